using System;
using System.IO;
using System.Xml.Serialization;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Informations sur le service (commande serverinfos)
    /// </summary>
    [Serializable]
    public class RepServerInfos
    {
        public string HostName = "";
        public int ListenPort;
        public string AliasName = "";
        public string NoMagasin = "";
        public bool RepFiltreMagasin;
        public bool IsMasterRep;
        public bool IsolatedMode;
        public bool ModeEcoleCaisse;
        public bool TestingMode;
        public bool IsSureNetwork;
        public string NoReplicateur = "";
        public int NUR;
        /// <summary>NUR de la base (dernier NUR connu)</summary>
        public int BaseNUR;
        /// <summary>Date de démarrage du service (UTC)</summary>
        public DateTime StartDate;
        public string CompilationTag = "";
        public string SGBDMVersion = "";
        public string ProductRevision = "";
        public string ProductRevisionToString = "";
        public string ReleaseTag = "";
        /// <summary>Mise à jour prête à installer (vide : aucune)</summary>
        public string ReleaseToInstall = "";
        public int FileProtocolHandled;
        /// <summary>Compression des échanges</summary>
        public string CompressionLayer = "";
        /// <summary>Taille à partir de laquelle un paquet est compressé</summary>
        public int ZipPoint;
        public string LicenceString = "";
        /// <summary>Certificat du service web (base64)</summary>
        public string WebCertificate = "";
        public string CertificateFingerPrint = "";
        /// <summary>Certificat du service (base64)</summary>
        public string PEMCertificate = "";
        /// <summary>Service parent</summary>
        public int RemoteNUR;
        public string RemoteHostName = "";

        public void SaveAsXML(TextWriter writer)
        {
            new XmlSerializer(typeof(RepServerInfos)).Serialize(writer, this);
        }
    }
}
