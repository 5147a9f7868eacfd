using System;
using System.IO;
using System.Xml.Serialization;

using IOLicence;
using NetworkLayer.Comm;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Description d'une connexion au service (commandes userinfos et who)
    /// </summary>
    [Serializable]
    public class RepConnectedUser
    {
        /// <summary>
        /// Propriétés d'un profil d'après son magasin et son champ flag
        /// </summary>
        public static RepProfilAttribute GetAttributes(string serviceNoMagasin, string profilNoMagasin, int flag)
        {
            var result = (RepProfilAttribute)(flag & 0xFF);
            if (profilNoMagasin == serviceNoMagasin)
                result |= RepProfilAttribute.LocalStore;
            return result;
        }

        public RepConnectedUser() { }

        public RepConnectedUser(VNWSlot slot)
        {
            SlotId = slot.Id;
            RemoteHost = Convert.ToString(slot.RemoteHostIP);
        }

        /// <summary>Numéro de la connexion sur le service</summary>
        public int SlotId;
        /// <summary>Adresse du client</summary>
        public string RemoteHost = "";
        /// <summary>"FE" pour un utilisateur, "REP" pour un service de réplication</summary>
        public string Type = "";
        public string Name = "";
        public string No_Profil = "";
        public string Email = "";
        public string ProfilIcon = "";
        public string StartPlugin = "";
        public TokenKind ProfilToken;
        public RepProfilAttribute Properties;
        /// <summary>Jeton de licence utilisé, en XML</summary>
        public string UsedToken = "";
        public string Rights = "";
        /// <summary>Accès en lecture seule à la base</summary>
        public string BaseParams = "";
        /// <summary>NUR d'un service de réplication</summary>
        public int NUR;
        public string macHash = "";
        /// <summary>Réseau sûr et local</summary>
        public bool SureLink;
        /// <summary>Echanges chiffrés</summary>
        public bool SecurizedLink;
        public string WebSessionId = "";
        public string MaintenanceId;
        public int MaintenanceLevelAccess;

        public void SaveAsXML(TextWriter writer)
        {
            new XmlSerializer(typeof(RepConnectedUser)).Serialize(writer, this);
        }
    }
}
