namespace NetworkLayer.Comm
{
    /// <summary>
    /// Chiffrement voulu pour un paquet (VNWPacket.SetEncryption).
    /// <para>The value is also stored with replication operations (column «RS»), so None must stay
    /// 0.</para>
    /// </summary>
    public enum VNWCrypting
    {
        /// <summary>No preference: crypted when the link has agreed on a key, clear otherwise.</summary>
        None = 0,

        /// <summary>Always sent clear, even on a crypted link.</summary>
        ClearOnly = 1,
        ForceNone = ClearOnly,
        NoCrypt = ClearOnly,
        NoEncryption = ClearOnly,
        Anonymous = ClearOnly,

        /// <summary>Always crypted; sending it on a link without a key throws
        /// VNWPacketCryptMissingKeyException.</summary>
        CryptedOnly = 2,
        Encrypt = CryptedOnly,
    }
}
