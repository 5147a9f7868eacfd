namespace EmbeddedHttpServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Acme;
    using EmbeddedHttpServer.Core;
    using EmbeddedHttpServer.Exceptions;
    using EmbeddedHttpServer.Utils;
    using ICSharpCode.SharpZipLib.Zip;
    using logger;
    using TemplateObjet;

    /// <summary>
    /// Serveur HTTP et HTTPS embarqué.
    /// <para>
    /// Il écoute sur les adresses de <see cref="Configuration"/> (<see cref="HttpConfig.BindAddressesList"/>) dès
    /// <see cref="Start"/>, et sert les ressources ajoutées par <see cref="AddResource"/>. Une connexion dont les
    /// premiers octets ne sont pas une requête HTTP est confiée aux gestionnaires de <see cref="CompatibilityRequired"/>.
    /// </para>
    /// </summary>
    public class HttpServer
    {
        public const string METHOD_GET = "GET";
        public const string METHOD_POST = "POST";
        public const string METHOD_PUT = "PUT";
        public const string METHOD_DELETE = "DELETE";
        public const string METHOD_PATCH = "PATCH";
        public const string METHOD_OPTIONS = "OPTIONS";
        public const string METHOD_HEAD = "HEAD";
        public const string METHOD_CONNECT = "CONNECT";
        public const string METHOD_TRACE = "TRACE";

        /// <summary>
        /// Les méthodes HTTP reconnues au début d'une connexion
        /// </summary>
        internal static readonly string[] METHODS = { METHOD_GET, METHOD_POST, METHOD_PUT, METHOD_DELETE, METHOD_PATCH, METHOD_OPTIONS, METHOD_HEAD, METHOD_CONNECT, METHOD_TRACE };

        private readonly Dictionary<string, HttpResource> _Resources = new Dictionary<string, HttpResource>(StringComparer.OrdinalIgnoreCase);
        private readonly List<HttpResource> _PatternResources = new List<HttpResource>();
        private readonly List<HttpServerSlot> _Slots = new List<HttpServerSlot>();
        private readonly Dictionary<LinkType, IOStats> _LinkStats = new Dictionary<LinkType, IOStats>();
        private HashSet<IPAddress> _HostAddresses;

        /// <summary>
        /// Nom du serveur (en-tête Server, royaume de l'identification)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Journal du serveur
        /// </summary>
        public ULog Logs { get; private set; }

        /// <summary>
        /// Traitement parent des traitements des requêtes
        /// </summary>
        public ProgressTraitment Traitment { get; private set; }

        /// <summary>
        /// Configuration : adresses d'écoute...
        /// </summary>
        public HttpConfig Configuration { get; set; } = new HttpConfig();

        /// <summary>
        /// Registre des sessions
        /// </summary>
        public HttpSessionsManager SessionsManager { get; private set; } = new HttpSessionsManager();

        /// <summary>
        /// Garde contre les attaques par force brute
        /// </summary>
        public HttpGuard Guard { get; private set; } = new HttpGuard();

        /// <summary>
        /// Certificat des connexions https
        /// </summary>
        public X509Certificate2 SSLCertificate { get; private set; }

        /// <summary>
        /// Une connexion dont les premiers octets ne sont pas une requête HTTP : le gestionnaire prend la connexion en
        /// charge. Sans gestionnaire, elle est fermée.
        /// </summary>
        public event CompatibilityRequiredHandler CompatibilityRequired;

        /// <summary>
        /// Construire un serveur HTTP
        /// </summary>
        /// <param name="name">nom du serveur, et de son journal</param>
        /// <param name="traitment">traitement parent des traitements des requêtes</param>
        public HttpServer(string name, ProgressTraitment traitment)
        {
            Name = name;
            Traitment = traitment;
            Logs = (traitment?.Logs ?? ULog.AppLog).OpenLog(name);
            foreach (LinkType linkType in new[] { LinkType.Local, LinkType.Host, LinkType.LAN, LinkType.WAN })
            {
                _LinkStats[linkType] = new IOStats();
            }
        }

        /// <summary>
        /// Remplace le registre des sessions (pour le partager avec d'autres services)
        /// </summary>
        public void SetSessionManager(HttpSessionsManager sessionsManager)
        {
            SessionsManager = sessionsManager;
        }

        /// <summary>
        /// Fin du bannissement de l'adresse (UTC), null si elle n'est pas bannie
        /// </summary>
        public DateTime? GetIsBanned(IPAddress address)
        {
            return Guard.GetBannedUntil(address);
        }

        /// <summary>
        /// Fixe le certificat des connexions https
        /// </summary>
        /// <param name="certificate">certificat avec sa clé privée</param>
        /// <param name="replace">faux pour ne le fixer que si aucun certificat ne l'est déjà</param>
        public void SetDefaultSSLCert(X509Certificate2 certificate, bool replace)
        {
            if (replace || SSLCertificate == null)
            {
                SSLCertificate = certificate;
            }
        }

        #region Certificats

        /// <summary>
        /// Délai avant expiration sous lequel un certificat du magasin est renouvelé
        /// </summary>
        public static readonly TimeSpan CERTIFICATE_RENEW_DELAY = TimeSpan.FromDays(30);

        /// <summary>
        /// Charge le certificat du domaine depuis le magasin (<see cref="HttpConfig.SSLCertsStorePath"/>, fichier
        /// &lt;domaine&gt;.pfx) et en fait le certificat des connexions https. S'il manque ou expire bientôt et que
        /// <paramref name="allowRequest"/> est vrai, un nouveau est demandé à l'autorité de certification (défi
        /// DNS-01). Rend vrai si le certificat des connexions https a changé.
        /// </summary>
        /// <param name="domain">domaine du certificat</param>
        /// <param name="allowRequest">vrai pour demander un certificat s'il le faut</param>
        /// <param name="enableSANForRenew">vrai pour qu'un renouvellement couvre aussi les sous-domaines</param>
        public async Task<bool> LoadCertificateAsync(string domain, bool allowRequest, bool enableSANForRenew, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(Configuration.SSLCertsStorePath) || string.IsNullOrEmpty(domain))
            {
                return false;
            }
            string certificateFile = Path.Combine(Configuration.SSLCertsStorePath, domain + ".pfx");
            X509Certificate2 stored = null;
            try
            {
                if (File.Exists(certificateFile))
                {
                    stored = new X509Certificate2(certificateFile, (string)null, X509KeyStorageFlags.Exportable);
                }
            }
            catch (Exception ex)
            {
                Logs.Warning(ex, "certificat illisible : {0}", certificateFile);
            }

            if (stored == null || stored.NotAfter.ToUniversalTime() - DateTime.UtcNow < CERTIFICATE_RENEW_DELAY)
            {
                if (allowRequest)
                {
                    bool isRenew = stored != null;
                    string[] names = isRenew && enableSANForRenew ? new[] { domain, "*." + domain } : new[] { domain };
                    try
                    {
                        Directory.CreateDirectory(Configuration.SSLCertsStorePath);
                        await new AcmeClient().OrderCertificateAsync(names, certificateFile, OnDns01ValidationAsync, ct).ConfigureAwait(false);
                        await OnCertificateGeneratedAsync(certificateFile, isRenew, ct).ConfigureAwait(false);
                        stored = new X509Certificate2(certificateFile, (string)null, X509KeyStorageFlags.Exportable);
                    }
                    catch (Exception ex)
                    {
                        Logs.Warning(ex, "impossible d'obtenir un certificat pour {0}", domain);
                    }
                }
                if (stored == null || stored.NotAfter.ToUniversalTime() < DateTime.UtcNow)
                {
                    return false;
                }
            }

            if (SSLCertificate != null && SSLCertificate.Thumbprint == stored.Thumbprint)
            {
                return false;
            }
            SetDefaultSSLCert(stored, true);
            return true;
        }

        /// <summary>
        /// Les noms couverts par un certificat : ses noms DNS alternatifs, sinon le nom de son sujet
        /// </summary>
        public List<string> GetCertificatNames(X509Certificate2 certificate)
        {
            var names = new List<string>();
            foreach (X509Extension extension in certificate.Extensions)
            {
                if (extension.Oid.Value != "2.5.29.17")
                {
                    continue;
                }
                foreach (string part in extension.Format(false).Split(new[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int sep = part.IndexOfAny(new[] { '=', ':' });
                    if (sep > 0 && part.Substring(0, sep).Trim().StartsWith("DNS", StringComparison.OrdinalIgnoreCase))
                    {
                        names.Add(part.Substring(sep + 1).Trim());
                    }
                }
            }
            if (names.Count == 0)
            {
                names.Add(certificate.GetNameInfo(X509NameType.DnsName, false));
            }
            return names;
        }

        /// <summary>
        /// Appelé quand un certificat vient d'être obtenu de l'autorité de certification
        /// </summary>
        protected virtual Task OnCertificateGeneratedAsync(string certificateFile, bool isRenew, CancellationToken ct)
        {
            Logs.Info("certificat {0} : {1}", isRenew ? "renouvelé" : "obtenu", certificateFile);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appelé pour publier le défi DNS-01 (enregistrement TXT _acme-challenge) avant sa validation par l'autorité
        /// de certification. Par défaut, rien ne le publie : la validation échoue.
        /// </summary>
        protected virtual Task OnDns01ValidationAsync(string dnsChallenge, CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ouvre les ports https d'écoute sur le routeur du réseau local (UPnP) quand le serveur démarre
        /// </summary>
        /// <param name="isMaster">vrai pour un service maître</param>
        /// <param name="name">nom du service, pour la description des redirections</param>
        public void SetUPNPAutoConfig(bool isMaster, string name)
        {
            _UPNPDescription = (isMaster ? "Polaris maître " : "Polaris ") + name;
        }

        private string _UPNPDescription;

        private async Task OpenRouterPortsAsync()
        {
            var mapper = new UPnP.UpnpPortMapper();
            foreach (ListenAddressDirective directive in CurrentlyListenOn)
            {
                if (directive.SSL && !await mapper.MapAsync(directive.Port, _UPNPDescription).ConfigureAwait(false))
                {
                    Logs.Warning("aucun routeur UPnP n'a ouvert le port {0}", directive.Port);
                }
            }
        }

        #endregion

        #region Ressources

        /// <summary>
        /// Ajoute une ressource ; elle remplace celle qui a le même chemin
        /// </summary>
        public void AddResource(HttpResource resource)
        {
            lock (_Resources)
            {
                if (resource.IsPattern)
                {
                    _PatternResources.RemoveAll(r => string.Equals(r.Path, resource.Path, StringComparison.OrdinalIgnoreCase));
                    _PatternResources.Add(resource);
                    // les chemins les plus longs, donc les plus précis, d'abord
                    _PatternResources.Sort((a, b) => b.Path.Length.CompareTo(a.Path.Length));
                }
                else
                {
                    _Resources[resource.Path] = resource;
                }
            }
        }

        /// <summary>
        /// La ressource servie pour un chemin : celle de ce chemin exact, sinon la plus précise dont le chemin à
        /// jokers correspond ; null si aucune.
        /// </summary>
        public HttpResource FindResource(string path)
        {
            lock (_Resources)
            {
                if (_Resources.TryGetValue(path, out HttpResource resource))
                {
                    return resource;
                }
                return _PatternResources.FirstOrDefault(r => r.Matches(path));
            }
        }

        /// <summary>
        /// Sert sous <paramref name="urlPrefix"/> les ressources incorporées de l'appelant dont le nom commence par
        /// <paramref name="resourcePrefix"/> : la ressource « préfixe.style.css » est servie en « urlPrefix/style.css ».
        /// </summary>
        public void AddResourcesFromManifest(string urlPrefix, string resourcePrefix)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string prefix = resourcePrefix.TrimEnd('.') + ".";
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    AddResource(new HttpResourceFromManifest(urlPrefix.TrimEnd('/') + "/" + name.Substring(prefix.Length), name, assembly));
                }
            }
        }

        /// <summary>
        /// Sert sous <paramref name="urlPrefix"/> les fichiers d'une archive zip, lus en mémoire
        /// </summary>
        public void AddResourcesFromZip(string urlPrefix, ZipInputStream zip)
        {
            using (zip)
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    if (!entry.IsFile)
                    {
                        continue;
                    }
                    var content = new MemoryStream();
                    zip.CopyTo(content);
                    string path = urlPrefix.TrimEnd('/') + "/" + entry.Name.Replace('\\', '/').TrimStart('/');
                    AddResource(new HttpResourceFromBytes(path, content.ToArray(), HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(entry.Name))));
                }
            }
        }

        /// <summary>
        /// Sert sous <paramref name="urlPrefix"/> les fichiers d'un dossier du disque
        /// </summary>
        public void AddResourcesFromDisk(string urlPrefix, string directory)
        {
            AddResource(new HttpResourceFromDirectory(urlPrefix.TrimEnd('/') + "/**", directory));
        }

        #endregion

        #region Ecoute

        /// <summary>
        /// Ecoute sur les adresses de la configuration. Une adresse qui ne peut pas être écoutée est journalisée et
        /// ignorée.
        /// </summary>
        public void Start()
        {
            _HostAddresses = GetHostAddresses();
            foreach (ListenAddressDirective directive in Configuration.BindAddresses)
            {
                try
                {
                    var slot = new HttpServerSlot(this, new TcpListener(directive.Address, directive.Port), directive.SSL, new IOStats());
                    slot.Start();
                    lock (_Slots)
                    {
                        _Slots.Add(slot);
                    }
                    _ = slot.RunAsync();
                    Logs.Info("écoute sur {0}", slot);
                }
                catch (Exception ex)
                {
                    Logs.Error(ex, "impossible d'écouter sur {0}", directive);
                }
            }
            if (_UPNPDescription != null)
            {
                _ = OpenRouterPortsAsync();
            }
        }

        /// <summary>
        /// Arrête l'écoute et termine les connexions (fermées de force après le délai, en secondes)
        /// </summary>
        public async Task StopAsync(int timeout = 30)
        {
            HttpServerSlot[] slots;
            lock (_Slots)
            {
                slots = _Slots.ToArray();
                _Slots.Clear();
            }
            await Task.WhenAll(slots.Select(s => s.StopAsync(timeout))).ConfigureAwait(false);
        }

        /// <summary>
        /// Les adresses actuellement écoutées
        /// </summary>
        public IEnumerable<ListenAddressDirective> CurrentlyListenOn
        {
            get
            {
                lock (_Slots)
                {
                    return _Slots.Select(s => s.GetListenAddressDirective()).ToList();
                }
            }
        }

        /// <summary>
        /// L'usage des connexions en cours
        /// </summary>
        public List<HttpUsage> GetUsages()
        {
            var results = new List<HttpUsage>();
            lock (_Slots)
            {
                foreach (var slot in _Slots)
                {
                    slot.CollectUsages(results);
                }
            }
            return results;
        }

        /// <summary>
        /// Copie des statistiques d'entrées/sorties
        /// </summary>
        public IOStatsCollection GetStatistics()
        {
            var result = new IOStatsCollection(DateTime.UtcNow);
            foreach (var kv in _LinkStats)
            {
                result.Set(kv.Key, kv.Value.Copy());
            }
            lock (_Slots)
            {
                foreach (var slot in _Slots)
                {
                    result.Set(slot.GetListenAddressDirective(), slot._IOStats.Copy());
                }
            }
            return result;
        }

        internal IOStats GetLinkStats(LinkType linkType)
        {
            return _LinkStats[linkType];
        }

        /// <summary>
        /// Type de lien avec une adresse : boucle locale, une adresse de la machine, réseau privé ou lien local, ou
        /// lien distant.
        /// </summary>
        public LinkType GetLinkType(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (IPAddress.IsLoopback(address))
            {
                return LinkType.Local;
            }
            if ((_HostAddresses ?? (_HostAddresses = GetHostAddresses())).Contains(address))
            {
                return LinkType.Host;
            }
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] b = address.GetAddressBytes();
                if (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254))
                {
                    return LinkType.LAN;
                }
            }
            else if (address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (address.GetAddressBytes()[0] & 0xFE) == 0xFC)
            {
                return LinkType.LAN;
            }
            return LinkType.WAN;
        }

        private static HashSet<IPAddress> GetHostAddresses()
        {
            var result = new HashSet<IPAddress>();
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                    {
                        result.Add(ua.Address);
                    }
                }
            }
            catch (Exception)
            {
                // sans la liste des interfaces, les adresses de la machine comptent comme celles du réseau
            }
            return result;
        }

        #endregion

        #region Requêtes

        /// <summary>
        /// Appelé quand une requête porte une identification HTTP Basic. Rend vrai si l'utilisateur est identifié ;
        /// sinon la requête reçoit une demande d'identification (401). Par défaut, personne n'est identifié.
        /// </summary>
        protected virtual Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Confie une connexion qui ne parle pas HTTP aux gestionnaires de <see cref="CompatibilityRequired"/> ; faux
        /// s'il n'y en a aucun.
        /// </summary>
        internal bool OnCompatibilityRequired(CompatibilityRequiredEventArgs args)
        {
            var handler = CompatibilityRequired;
            if (handler == null)
            {
                return false;
            }
            handler(args);
            return true;
        }

        /// <summary>
        /// Traite une requête : session, identification, puis la ressource qui correspond au chemin
        /// </summary>
        internal async Task ProcessRequestAsync(HttpResponse response)
        {
            HttpRequest request = response.Request;
            try
            {
                string sessionId = request.Cookies[HttpSessionsManager.COOKIE_NAME];
                if (sessionId != null)
                {
                    request.ReinitSession(SessionsManager.FetchById(sessionId));
                }

                string authorization = request.Headers["Authorization"];
                if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                    int colon = credentials.IndexOf(':');
                    string user = colon < 0 ? credentials : credentials.Substring(0, colon);
                    string password = colon < 0 ? "" : credentials.Substring(colon + 1);
                    if (!await OnRequestAuthorizationAsync(response, user, password).ConfigureAwait(false))
                    {
                        if (!response.IsConfigured)
                        {
                            response.ConfigureResponseAuth("Identification refusée");
                        }
                        return;
                    }
                }

                HttpResource resource = FindResource(Uri.UnescapeDataString(request.URI.AbsolutePath));
                if (resource == null)
                {
                    throw new HttpErrorException(HttpStatusCode.NotFound, "Ressource introuvable : " + request.URI.AbsolutePath);
                }
                await resource.ExecuteAsync(response).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                if (!(ex is HttpErrorException))
                {
                    request.Logs.Error(ex, "erreur à l'exécution de {0} {1}", request.Method, request.URI.AbsolutePath);
                }
                if (!response.HeadersSent)
                {
                    response.ConfigureResponseError(ex);
                }
            }
        }

        #endregion
    }
}
