using System;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Propriétés d'un profil utilisateur pour le service : les bits 0 à 7 reprennent ceux de
    /// profil.flag, les suivants sont calculés à la connexion
    /// </summary>
    [Flags]
    public enum RepProfilAttribute
    {
        /// <summary>Aucune propriété</summary>
        NoAccess = 0,
        /// <summary>Le profil peut ouvrir plusieurs sessions à la fois (profil.flag bit 0)</summary>
        CanHaveMultipleSession = 0x1,
        /// <summary>Le profil est rattaché au magasin du service</summary>
        LocalStore = 0x100,
    }
}
