using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;

using NetworkLayer.Utilitaires;
using RepClient.Utilitaires;

namespace RepClient
{
    /// <summary>
    /// Configuration locale d'un service de réplication (un élément RepConfig de repdconf.xml).
    /// Les adresses (base, proxy, anciens maîtres de secours) s'écrivent dans le fichier sous la
    /// forme texte des URL, par exemple postgres://postgres@127.0.0.1:55432/repdaemon.
    /// </summary>
    [Serializable]
    public class RepConfig
    {
        /// <summary>
        /// Appelé quand la configuration locale est (ré)appliquée
        /// </summary>
        public delegate void LocalConfigChangeHandler(RepConfig Source);

        /// <summary>
        /// Appelé quand la configuration distante est (ré)appliquée, avec celle qu'elle remplace
        /// </summary>
        public delegate void RemoteConfigChangeHandler(RepConfig Source, RepRemoteConfig OldConfig, DbConnection SqlConnection);

        public event LocalConfigChangeHandler LocalConfigChange;
        public event RemoteConfigChangeHandler RemoteConfigChange;

        /// <summary>Identifiant du service dans le fichier (sert à le retrouver à l'enregistrement)</summary>
        public int ServiceId;

        /// <summary>Seul le premier service actif du fichier est démarré</summary>
        public bool Active;

        /// <summary>Refuser de démarrer si plusieurs PostgreSQL sont installés</summary>
        public bool OnePostgres;

        /// <summary>Nom public du service ("auto" : pris dans le certificat)</summary>
        public string HostName = "";

        /// <summary>Adresses d'écoute, séparées par des virgules, espaces ou points-virgules</summary>
        public string ListenAddress = "0.0.0.0";

        /// <summary>Port d'écoute déclaré dans la chaîne de réplication</summary>
        public ushort ListenPort;

        /// <summary>Port d'écoute principal (0 : seul ListenPort est utilisé)</summary>
        public int AutoPort;

        /// <summary>Port https de service d'un maître (0 : aucun)</summary>
        public int ServicePort;

        /// <summary>Service maître (TLR) de la chaîne de réplication</summary>
        public bool IsMasterRep;

        /// <summary>Dossier de travail du service, terminé par un séparateur</summary>
        public string ZonePath = "";

        /// <summary>Dossier temporaire des exécutables (mises à jour)</summary>
        public string TmpExePath = Path.GetTempPath();

        /// <summary>Dossier des journaux (vide : logs dans la zone)</summary>
        public string LogFile = "";

        /// <summary>Dossier de licence.xml, keeper.xml et server-keys.xml</summary>
        public string LicencePath = "";

        /// <summary>Dossier des utilitaires PostgreSQL (psql, pg_dump)</summary>
        public string BddSaveUtilities = "";

        /// <summary>Adresses des services parents (hôte:port), séparées par des virgules</summary>
        public string MasterAddresses = "";

        /// <summary>Certificat PEM ou P12 du service (vide : aucun)</summary>
        public string AutorityPEMFile = "";

        /// <summary>Mot de passe du certificat P12</summary>
        public string P12Password = "";

        /// <summary>Ouvrir les ports sur le routeur par UPnP</summary>
        public bool OpenRouterPortWithUPNP;

        /// <summary>La migration de l'écoute vers IPv6 a été faite</summary>
        public bool MigrationIPv6;

        /// <summary>Ne pas précharger les numéros maximum des tables au démarrage</summary>
        public bool SkipMaxTablePreLoading;

        /// <summary>Répondre aux commandes SOAP (commande soap)</summary>
        public bool HandleSOAP;

        /// <summary>Identifiant de l'accès superviseur des commandes SOAP ("" : aucun)</summary>
        public string SOAPSuperAccessLogin = "";

        /// <summary>Mot de passe de l'accès superviseur des commandes SOAP</summary>
        public string SOAPSuperAccessPassword = "";

        /// <summary>Autoriser les tests de non-régression (commande regressiontests)</summary>
        public bool AllowRegressionsTests;

        /// <summary>Configuration tenue par le superviseur (copie locale)</summary>
        public RepRemoteConfig RemoteConfiguration = new RepRemoteConfig();

        /// <summary>Base de données du service</summary>
        [XmlIgnore]
        public VNWURL SQLServerURL;

        VNWURL _SQLServerROURL;

        /// <summary>Accès en lecture seule à la base, donné aux frontaux (sans valeur : SQLServerURL)</summary>
        [XmlIgnore]
        public VNWURL SQLServerROURL
        {
            get { return _SQLServerROURL ?? SQLServerURL; }
            set { _SQLServerROURL = value; }
        }

        /// <summary>Proxy HTTP des accès à l'extérieur (null : aucun)</summary>
        [XmlIgnore]
        public VNWURL Proxy;

        /// <summary>Ancien maître de secours, repris dans MasterAddresses au démarrage</summary>
        [XmlIgnore]
        public VNWURL FallBackMasterRep;

        /// <summary>Ancien maître de secours local, repris dans MasterAddresses au démarrage</summary>
        [XmlIgnore]
        public VNWURL LocalFallBackMasterRep;

        #region Forme texte des URL dans le fichier

        [XmlElement("SQLServerURL"), EditorBrowsable(EditorBrowsableState.Never)]
        public string SQLServerURLText { get { return UrlToText(SQLServerURL); } set { SQLServerURL = TextToUrl(value); } }

        [XmlElement("SQLServerROURL"), EditorBrowsable(EditorBrowsableState.Never)]
        public string SQLServerROURLText { get { return UrlToText(_SQLServerROURL); } set { _SQLServerROURL = TextToUrl(value); } }

        [XmlElement("Proxy"), EditorBrowsable(EditorBrowsableState.Never)]
        public string ProxyText { get { return UrlToText(Proxy); } set { Proxy = TextToUrl(value); } }

        [XmlElement("FallBackMasterRep"), EditorBrowsable(EditorBrowsableState.Never)]
        public string FallBackMasterRepText { get { return UrlToText(FallBackMasterRep); } set { FallBackMasterRep = TextToUrl(value); } }

        [XmlElement("LocalFallBackMasterRep"), EditorBrowsable(EditorBrowsableState.Never)]
        public string LocalFallBackMasterRepText { get { return UrlToText(LocalFallBackMasterRep); } set { LocalFallBackMasterRep = TextToUrl(value); } }

        static string UrlToText(VNWURL url)
        {
            return url == null ? null : url.ToString();
        }

        static VNWURL TextToUrl(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : VNWURL.FromString(text.Trim());
        }

        #endregion

        /// <summary>
        /// Port sur lequel les clients joignent le service : AutoPort s'il est fixé, sinon ListenPort
        /// </summary>
        public int StdListenPort
        {
            get { return AutoPort > 0 ? AutoPort : ListenPort; }
        }

        /// <summary>
        /// Nom d'affichage du service : l'alias s'il existe, sinon hôte:port
        /// </summary>
        public string Name()
        {
            if (RemoteConfiguration != null && !string.IsNullOrEmpty(RemoteConfiguration.RepAlias))
                return RemoteConfiguration.RepAlias;
            return HostName + ":" + StdListenPort;
        }

        /// <summary>
        /// Adresses des services parents, dans l'ordre de MasterAddresses, suivies des anciens
        /// maîtres de secours local puis distant quand ils n'y sont pas déjà
        /// </summary>
        public List<VNWURL> GetMasterAddressesList()
        {
            var list = new List<VNWURL>();
            var seen = new HashSet<string>();
            foreach (var entry in (MasterAddresses ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                Add(list, seen, VNWURL.FromString(entry.Contains("://") ? entry : "null://" + entry));
            Add(list, seen, LocalFallBackMasterRep);
            Add(list, seen, FallBackMasterRep);
            return list;
        }

        static void Add(List<VNWURL> list, HashSet<string> seen, VNWURL url)
        {
            if (url != null && !string.IsNullOrEmpty(url.Host) && seen.Add(url.ToString(false)))
                list.Add(url);
        }

        /// <summary>
        /// Forme texte de MasterAddresses pour une liste d'adresses (hôte:port séparés par des virgules)
        /// </summary>
        public static string IntoMasterAddressesString(List<VNWURL> addresses)
        {
            var parts = new List<string>();
            foreach (var url in addresses)
                parts.Add(url.ToString(false));
            return string.Join(",", parts);
        }

        /// <summary>
        /// Applique la configuration locale : prévient les abonnés de LocalConfigChange
        /// </summary>
        public void ApplyLocalChanges()
        {
            LocalConfigChange?.Invoke(this);
        }

        /// <summary>
        /// Applique la configuration distante (RemoteConfiguration) : prévient les abonnés de
        /// RemoteConfigChange avec celle qui était en place avant le rechargement
        /// </summary>
        public void ApplyRemoteChanges(DbConnection SqlConnection, RepRemoteConfig OldConfig)
        {
            RemoteConfigChange?.Invoke(this, OldConfig, SqlConnection);
        }
    }
}
