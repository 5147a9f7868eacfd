using System;
using LoadResources;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Un paquet doit être chiffré (ou a été reçu chiffré) alors qu'aucune clé n'a été convenue sur
    /// la liaison.
    /// </summary>
    public class VNWPacketCryptMissingKeyException : Exception
    {
        public VNWPacketCryptMissingKeyException()
            : base(LoadPack.Translate("Aucune clé de chiffrement n'a été convenue sur cette liaison !"))
        {
        }
    }
}
