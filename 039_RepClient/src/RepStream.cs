using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Serialization;
using LoadResources;
using logger;
using Microsoft.Win32;
using NetworkLayer.Comm;
using NetworkLayer.Stats;
using NetworkLayer.Utilitaires;
using RepClient.Api;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepClient.Utilitaires;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Liaison d'un service de réplication avec son service superviseur (parent), par le protocole
    /// binaire : ouverture (HELLO, SERVERINFOS, contrôle du certificat du parent), échange de la
    /// clé de chiffrement, commandes, et, une fois la liaison établie, l'API web du parent et
    /// l'envoi des journaux.
    /// <para>The certificates of the parents that were accepted are kept in a file
    /// (server-keys.xml, see ChangeCertificatesValidation); a parent whose certificate is not
    /// there is refused with the error 0x2000_92 unless a CertificateApprove handler accepts
    /// it.</para>
    /// </summary>
    public class RepStream : VNWClient
    {
        /// <summary>
        /// Version of the protocol announced in HELLO.
        /// </summary>
        const int ProtocolVersion = 3;

        /// <summary>
        /// The parent presents a certificate that was not accepted.
        /// </summary>
        public const uint ErrUnknownCertificate = 0x2000_92;

        /// <summary>
        /// The runtime does not meet the prerequisites.
        /// </summary>
        public const uint ErrPreRequisite = 0x2000_93;

        /// <summary>
        /// Release key of the .NET Framework 4.8 (registry, NDP\v4\Full).
        /// </summary>
        const int DotNet48Release = 528040;

        [Flags]
        public enum StreamState
        {
            Disconnected = 0,
            /// <summary>Opened: the parent has answered HELLO and proved its certificate.</summary>
            Connected = 1,
        }

        public delegate void CertificateApproveHandler(RepStream Source, X509Certificate2 Certificate, OpenConfig Config, ref bool Approved);

        /// <summary>
        /// Asked whether the certificate of the parent is accepted; Approved comes in set to
        /// whether it is among the certificates accepted before.
        /// </summary>
        public event CertificateApproveHandler CertificateApprove;

        public StreamState LinkState { get; private set; }

        /// <summary>
        /// Port of the parent; 0 before the link is opened.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Where the traffic of the link is counted.
        /// </summary>
        public VNWLinkDuplexStats StatsCollector
        {
            get { return Stats; }
            set { Stats = value; }
        }

        /// <summary>
        /// What was agreed with the parent.
        /// </summary>
        public VNWCapabilities ServerCaps
        {
            get { return EndPointCaps; }
        }

        /// <summary>
        /// What the parent says of itself (SERVERINFOS).
        /// </summary>
        public RepServerInfos CurrentService { get; private set; }

        /// <summary>
        /// Certificate of the parent.
        /// </summary>
        public X509Certificate2 ServiceCertificate { get; private set; }

        public ApiClientsManager APIs { get; } = new ApiClientsManager();

        /// <summary>
        /// Web API of the parent, once the link is opened.
        /// </summary>
        public WebAPI WebAPI { get; private set; }

        LogsReplicator _LogsReplicator;

        #region Ouverture

        /// <summary>
        /// Opens the link with the first of the addresses («hôte:port» or URLs, separated by ',',
        /// ';' or ' ') that answers; returns it. A refused certificate stops at once
        /// (UEG_Exception 0x2000_92); any other failure goes to the next address, and the last one
        /// is thrown.
        /// </summary>
        public VNWURL OpenMultiHosts(ProgressTraitment tt, string addresses)
        {
            Exception last = null;
            foreach (var entry in (addresses ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var url = VNWURL.FromString(entry.Contains("://") ? entry : "null://" + entry);
                try
                {
                    using (tt.Doing("Connexion à {0}", url.ToString(false)))
                        OpenHost(tt, url);
                    return url;
                }
                catch (UEG_Exception ex) when (ex.UError.IdErr == ErrUnknownCertificate)
                {
                    base.Close();
                    throw;
                }
                catch (Exception ex)
                {
                    base.Close();
                    tt.Logs.Info("Connexion à {0} impossible : {1}", url.ToString(false), ex.Message);
                    last = ex;
                }
            }
            throw last ?? new LException("Aucune adresse de service superviseur n'est configurée !");
        }

        void OpenHost(ProgressTraitment tt, VNWURL url)
        {
            EndPointCaps.SetCryptingMethod(VNWCryptingMethod.NoCrypting, null);
            EndPointCaps.SupportZipping = 0;
            Open(new OpenConfig(url));

            var answer = Send(tt, VNWPacket.BuildQuery("HELLO", ProtocolVersion.ToString()));
            if (answer.AnswerCode != RepProtocol.CommandOk)
                throw new RepException(answer);

            answer = Send(tt, VNWPacket.BuildQuery("SERVERINFOS", "ignorebdd"));
            if (answer.AnswerCode != RepProtocol.CommandOk || answer.StringDatas.Count == 0)
                throw new RepException(answer);
            using (var reader = new StringReader(answer.StringDatas[0]))
                CurrentService = (RepServerInfos)new XmlSerializer(typeof(RepServerInfos)).Deserialize(reader);

            ServiceCertificate = new X509Certificate2(Convert.FromBase64String(CurrentService.PEMCertificate));
            bool approved = LookValidatedCertificate(ServiceCertificate);
            CertificateApprove?.Invoke(this, ServiceCertificate, Config, ref approved);
            if (!approved)
                throw new UEG_Exception(ErrUnknownCertificate, LoadPack.StringFormat("Le certificat {0} présenté par {1} est inconnu",
                    ServiceCertificate.Thumbprint, url.ToString(false)));

            CheckKey(tt);

            if (string.Equals(CurrentService.CompressionLayer, "gzip", StringComparison.OrdinalIgnoreCase))
                EndPointCaps.SupportZipping = CurrentService.ZipPoint;
            WebAPI = new WebAPI(url.Host, url.Port);
            Port = url.Port;
            LinkState = StreamState.Connected;
        }

        /// <summary>
        /// The parent proves that it holds the private key of its certificate (CHECKKEY).
        /// </summary>
        void CheckKey(ProgressTraitment tt)
        {
            string challenge = null;
            string expected = null;
            VNWAuthChallengeResponse.GenerateChallenge((RSACryptoServiceProvider)ServiceCertificate.PublicKey.Key, ref challenge, ref expected);
            var answer = Send(tt, VNWPacket.BuildQuery("CHECKKEY", challenge));
            if (answer.AnswerCode != RepProtocol.CommandOk)
                throw new RepException(answer);
            if (answer.StringDatas.Count == 0 || answer.StringDatas[0] != expected)
                throw new LException("Le service ne détient pas la clé privée du certificat qu'il présente !");
        }

        /// <summary>
        /// Agrees with the parent on a DES key, sent crypted with the public key of its
        /// certificate; the packets are crypted from then on.
        /// </summary>
        public void ExchangeDESKey(ProgressTraitment tt)
        {
            byte[] key;
            using (var des = DES.Create())
                key = des.Key;
            var rsa = (RSACryptoServiceProvider)ServiceCertificate.PublicKey.Key;
            var query = VNWPacket.BuildQuery("DESKEY", Convert.ToBase64String(rsa.Encrypt(key, false)));
            query.SetEncryption(VNWCrypting.ClearOnly);

            // The key is known here before the parent answers, since the parent crypts what it
            // sends as soon as it has the key.
            EndPointCaps.SetCryptingMethod(VNWCryptingMethod.Des, key);
            var answer = Send(tt, query);
            if (answer.AnswerCode != RepProtocol.CommandOk)
            {
                EndPointCaps.SetCryptingMethod(VNWCryptingMethod.NoCrypting, null);
                throw new RepException(answer);
            }
        }

        #endregion

        /// <summary>
        /// Sends a command and returns the answer of the parent. Throws IOException when the link
        /// is lost.
        /// </summary>
        public RepMessage Send(ProgressTraitment tt, VNWPacket packet)
        {
            return new RepMessage(Query(tt, packet));
        }

        /// <summary>
        /// Starts sending the journals of this service to the parent, until the link ends.
        /// </summary>
        public void StartReplicateLogs()
        {
            if (_LogsReplicator == null)
                _LogsReplicator = new LogsReplicator(ULog.AppLog.LogSystem, this);
        }

        /// <summary>
        /// Downloads a file of the parent (path from its zone) into a file or a folder.
        /// </summary>
        public void DownloadFile(ProgressTraitment tt, string file, string destination, bool resume, int tries)
        {
            string localFile = Directory.Exists(destination) ? Path.Combine(destination, Path.GetFileName(file)) : destination;
            WebAPI.DownloadFile(tt, file, localFile, resume, tries);
        }

        /// <summary>
        /// Tells the parent (QUIT) and closes the link.
        /// </summary>
        public void Close(RepBrokeReason reason)
        {
            if (Connected)
            {
                Logs.Debug("Fermeture de la liaison avec le service superviseur ({0})", reason);
                Send(VNWPacket.BuildQuery("QUIT"));
            }
            base.Close();
        }

        public override void Close()
        {
            Close(RepBrokeReason.Nothing);
        }

        protected override void OnDisconnected()
        {
            LinkState = StreamState.Disconnected;
            var replicator = _LogsReplicator;
            _LogsReplicator = null;
            replicator?.Dispose();
        }

        #region Prérequis

        /// <summary>
        /// Checks that the runtime can run the service (level 1: .NET Framework 4.8 or Mono).
        /// Throws UEG_Exception 0x2000_93 when it cannot.
        /// </summary>
        public static void CheckPreRequisite(int level)
        {
            if (level < 1 || Type.GetType("Mono.Runtime") != null)
                return;
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                int release = Convert.ToInt32(key?.GetValue("Release") ?? 0);
                if (release < DotNet48Release)
                    throw new UEG_Exception(ErrPreRequisite, LoadPack.StringFormat("Le .NET Framework 4.8 est nécessaire ({0} installé)", GetFrameworkVersion()));
            }
        }

        public static string GetFrameworkVersion()
        {
            return System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        }

        #endregion

        #region Certificats reconnus

        static readonly object _KnownSync = new object();
        static string _KnownFile;
        static readonly Dictionary<string, string> _Known = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// HTTPS connections of the process also accept the certificates accepted here.
        /// </summary>
        public static void InstallCertificatesValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || (certificate != null && LookValidatedCertificate(new X509Certificate2(certificate)));
        }

        /// <summary>
        /// Takes the accepted certificates from this file (and keeps them there).
        /// </summary>
        public static void ChangeCertificatesValidation(string fileName)
        {
            lock (_KnownSync)
            {
                _KnownFile = fileName;
                _Known.Clear();
                if (!File.Exists(fileName))
                    return;
                foreach (var key in XDocument.Load(fileName).Root.Elements("Key"))
                    _Known[(string)key.Attribute("thumbprint")] = key.Value;
            }
        }

        /// <summary>
        /// Accepts a certificate from now on.
        /// </summary>
        public static void ValidateCertificate(ProgressTraitment tt, X509Certificate2 certificate)
        {
            lock (_KnownSync)
            {
                _Known[certificate.Thumbprint] = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
                if (_KnownFile != null)
                {
                    var root = new XElement("ServerKeys");
                    foreach (var known in _Known)
                        root.Add(new XElement("Key", new XAttribute("thumbprint", known.Key), known.Value));
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_KnownFile)));
                    new XDocument(root).Save(_KnownFile);
                }
            }
            tt.Logs.Info("Certificat {0} ({1}) reconnu", certificate.Thumbprint, certificate.Subject);
        }

        public static bool LookValidatedCertificate(X509Certificate2 certificate)
        {
            lock (_KnownSync)
                return _Known.ContainsKey(certificate.Thumbprint);
        }

        #endregion
    }
}
