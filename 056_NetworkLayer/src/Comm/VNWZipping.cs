namespace NetworkLayer.Comm
{
    /// <summary>
    /// Compression voulue pour un paquet (VNWPacket.SetZipping).
    /// </summary>
    public enum VNWZipping
    {
        /// <summary>Zipped when its data is larger than the size the other end accepts
        /// (VNWCapabilities.SupportZipping); never when that size is 0.</summary>
        Default = 0,

        /// <summary>Always sent as it is.</summary>
        ClearOnly = 1,
        NotZipped = ClearOnly,

        /// <summary>Always zipped.</summary>
        Zipping = 2,
    }
}
