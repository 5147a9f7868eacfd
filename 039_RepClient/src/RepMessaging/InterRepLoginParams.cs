using System;

using TemplateObjet;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Identification d'un service auprès de son parent (commande replogin)
    /// </summary>
    [Serializable]
    public class InterRepLoginParams : SerializableXml<InterRepLoginParams>
    {
        public string HostName = "";
        public ushort Port;
        public int NUR;
        /// <summary>Marque de la base du service</summary>
        public string BDDTag = "";
        /// <summary>Identifiant de la licence</summary>
        public string LicenceSign = "";
        public string LicenceMD5 = "";
        /// <summary>Certificat du service (base64)</summary>
        public string Certificat = "";
    }
}
