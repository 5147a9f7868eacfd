using System.ComponentModel;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Algorithme de chiffrement convenu sur une liaison (commande DESKEY).
    /// </summary>
    public enum VNWCryptingMethod
    {
        [Description("Aucun")] NoCrypting = 0,
        [Description("Aucun")] ClearOnly = NoCrypting,
        [Description("Aucun")] VNW_CRYPT_NONE = NoCrypting,

        /// <summary>DES, CBC mode, 8-byte key.</summary>
        [Description("DES")] Des = 1,
    }
}
