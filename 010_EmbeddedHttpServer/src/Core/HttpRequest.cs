namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Net;
    using EmbeddedHttpServer.Utils;
    using logger;
    using TemplateObjet;

    /// <summary>
    /// Requête HTTP reçue par le serveur
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// Le serveur qui a reçu la requête
        /// </summary>
        public HttpServer HttpServer { get; private set; }

        /// <summary>
        /// Méthode HTTP (GET, POST...), voir <see cref="HttpServer.METHOD_GET"/> et les suivantes
        /// </summary>
        public string Method { get; private set; }

        /// <summary>
        /// Adresse demandée, complète (schéma, hôte, port, chemin et paramètres)
        /// </summary>
        public Uri URI { get; private set; }

        /// <summary>
        /// Version du protocole (HTTP/1.0 ou HTTP/1.1)
        /// </summary>
        public string HttpVersion { get; private set; }

        /// <summary>
        /// Paramètres de l'adresse, et ceux du corps d'un formulaire (application/x-www-form-urlencoded)
        /// </summary>
        public HttpValues QueryData { get; private set; }

        /// <summary>
        /// En-têtes de la requête
        /// </summary>
        public HttpValues Headers { get; private set; }

        /// <summary>
        /// Cookies de la requête
        /// </summary>
        public HttpValues Cookies { get; private set; }

        /// <summary>
        /// Vrai si la requête est arrivée chiffrée (https)
        /// </summary>
        public bool IsSSL { get; private set; }

        /// <summary>
        /// Type de lien réseau avec l'appelant
        /// </summary>
        public LinkType LinkType { get; private set; }

        /// <summary>
        /// Adresse de l'appelant
        /// </summary>
        public IPEndPoint RemoteEndpoint { get; private set; }

        /// <summary>
        /// Adresse d'écoute qui a reçu la requête
        /// </summary>
        public IPEndPoint LocalEndpoint { get; private set; }

        /// <summary>
        /// Session de la requête, null si aucune
        /// </summary>
        public HttpSession Session { get; private set; }

        /// <summary>
        /// Corps de la requête (vide s'il n'y en a pas)
        /// </summary>
        public Stream RequestBodyStream { get; internal set; }

        /// <summary>
        /// Journal de la requête
        /// </summary>
        public ULog Logs { get; private set; }

        /// <summary>
        /// Traitement qui exécute la requête
        /// </summary>
        public ProgressTraitment Traitment { get; internal set; }

        /// <summary>
        /// Racine du site tel que l'appelant le voit : schéma://hôte:port/
        /// </summary>
        public string RootURI => URI.GetLeftPart(UriPartial.Authority) + "/";

        /// <summary>
        /// Vrai si la requête a été relayée par un mandataire (en-tête X-Forwarded-For)
        /// </summary>
        public bool IsProxy => Headers["X-Forwarded-For"] != null;

        /// <summary>
        /// En-tête Origin, null s'il est absent
        /// </summary>
        public string Origin => Headers["Origin"];

        /// <summary>
        /// En-tête Accept, vide s'il est absent
        /// </summary>
        public string Accept => Headers["Accept"] ?? "";

        /// <summary>
        /// En-tête User-Agent, vide s'il est absent
        /// </summary>
        public string UserAgent => Headers["User-Agent"] ?? "";

        /// <summary>
        /// Longueur du corps de la requête (en-tête Content-Length), -1 si elle n'est pas annoncée
        /// </summary>
        public long ContentLength => long.TryParse(Headers["Content-Length"], out long length) ? length : -1;

        /// <summary>
        /// Type du corps de la requête, vide s'il est absent
        /// </summary>
        public string ContentType => Headers["Content-Type"] ?? "";

        internal HttpRequest(HttpServer server, string method, Uri uri, string httpVersion, HttpValues headers, bool isSSL, LinkType linkType,
            IPEndPoint remoteEndpoint, IPEndPoint localEndpoint, ULog logs)
        {
            HttpServer = server;
            Method = method;
            URI = uri;
            HttpVersion = httpVersion;
            Headers = headers;
            IsSSL = isSSL;
            LinkType = linkType;
            RemoteEndpoint = remoteEndpoint;
            LocalEndpoint = localEndpoint;
            Logs = logs;
            QueryData = HttpValues.ParseUrlEncoded(uri.Query);
            Cookies = new HttpValues();
            foreach (string cookie in (headers["Cookie"] ?? "").Split(';'))
            {
                int eq = cookie.IndexOf('=');
                if (eq > 0)
                {
                    Cookies.Add(cookie.Substring(0, eq).Trim(), cookie.Substring(eq + 1).Trim());
                }
            }
            RequestBodyStream = Stream.Null;
        }

        /// <summary>
        /// Change la session de la requête (null : aucune) ; le journal de la requête reçoit les informations de la
        /// nouvelle session.
        /// </summary>
        public void ReinitSession(HttpSession session)
        {
            Session = session;
            session?.SetLogInformation(Logs);
        }
    }
}
