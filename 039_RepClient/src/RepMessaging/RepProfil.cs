using System;

using IOLicence;
using TemplateObjet;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Profil proposé à la connexion (commande profiles)
    /// </summary>
    [Serializable]
    public class RepProfil : SerializableXml<RepProfil>
    {
        public string No_Profil = "";
        /// <summary>Nom d'utilisateur</summary>
        public string CompleteName = "";
        /// <summary>Magasin du profil</summary>
        public string SiteName = "";
        public string ProfilIcon = "";
        /// <summary>Type de jeton de licence consommé</summary>
        public TokenKind TokenKind;
        public RepProfilAttribute Properties;
        /// <summary>Un jeton de ce type est libre</summary>
        public bool HaveToken;
    }
}
