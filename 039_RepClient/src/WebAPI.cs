using System;
using System.IO;
using System.Net;
using System.Text;

using Newtonsoft.Json;

using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Accès à l'API web historique d'un service de réplication (/core/api/Classe.Methode) :
    /// la session est portée par le cookie SESSION_ID, les résultats sont demandés en JSON
    /// (output=json).
    /// </summary>
    public class WebAPI
    {
        const string ApiPath = "/core/api/";

        readonly string _Host;
        readonly int _Port;

        public WebAPI(string host, int port, string sessionId = null)
        {
            _Host = host;
            _Port = port;
            SessionID = sessionId ?? "";
        }

        /// <summary>Session ouverte sur le service (vide : aucune)</summary>
        public string SessionID { get; private set; }

        /// <summary>Adresse racine du service web, sans / final</summary>
        public string WebServiceURI
        {
            get { return new UriBuilder("http", _Host, _Port).Uri.ToString().TrimEnd('/'); }
        }

        public void UpdateSessionId(string sessionId)
        {
            SessionID = sessionId ?? "";
        }

        /// <summary>
        /// Client HTTP sur la racine du service, porteur du cookie de session
        /// </summary>
        public HttpClient GetHttpClient()
        {
            var client = new HttpClient();
            client.BaseAddress = WebServiceURI + "/";
            client.Encoding = Encoding.UTF8;
            if (SessionID != "")
                client.Cookies.Add(new Uri(client.BaseAddress), new Cookie("SESSION_ID", SessionID));
            return client;
        }

        /// <summary>
        /// Requête GET de l'API ; "query" est "Classe.Methode[?arguments]"
        /// </summary>
        public HttpWebResponse Get(ProgressTraitment tt, string query)
        {
            tt.CancelCheck();
            return (HttpWebResponse)CreateRequest(query, null).GetResponse();
        }

        /// <summary>
        /// Résultat texte d'une méthode de l'API
        /// </summary>
        public string GetString(ProgressTraitment tt, string query)
        {
            return Get<string>(tt, query, "");
        }

        /// <summary>
        /// Résultat d'une méthode de l'API ; defaultValue si la réponse est vide
        /// </summary>
        public T Get<T>(ProgressTraitment tt, string query, T defaultValue)
        {
            using (var response = Get(tt, query))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var json = reader.ReadToEnd();
                if (json.Trim() == "")
                    return defaultValue;
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        /// <summary>
        /// Envoie "data", de sa position à sa fin actuelle, en corps d'une requête POST ; "args"
        /// donne les arguments nom, valeur, ...
        /// </summary>
        public void Post(ProgressTraitment tt, string query, Stream data, params string[] args)
        {
            var request = CreateRequest(query, args);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.ContentLength = data.Length - data.Position;
            request.AllowWriteStreamBuffering = false;
            using (var body = request.GetRequestStream())
                tt.Copy(data, body, request.ContentLength);
            request.GetResponse().Close();
        }

        /// <summary>
        /// Télécharge un fichier du service (Files.Download) dans localFile. Avec resume, un fichier
        /// local déjà commencé est complété. Une coupure réseau est réessayée jusqu'à "tries"
        /// tentatives ; une erreur HTTP est remontée telle quelle.
        /// </summary>
        public void DownloadFile(ProgressTraitment tt, string file, string localFile, bool resume, int tries)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    long done = resume && File.Exists(localFile) ? new FileInfo(localFile).Length : 0;
                    var request = CreateRequest("Files.Download", new[] { "file", file });
                    if (done > 0)
                        request.AddRange(done);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var source = response.GetResponseStream())
                    using (var target = new FileStream(localFile, response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        tt.Copy(source, target);
                    return;
                }
                catch (WebException ex) when (!(ex.Response is HttpWebResponse) && attempt < tries)
                {
                    tt.Logs.Warning(ex, "téléchargement de {0} interrompu, nouvel essai", file);
                    tt.CancelableSleep(1000);
                }
            }
        }

        /// <summary>
        /// Téléchargement par le proxy de synchronisation. Aucun service ne dépose d'archive sur ce
        /// proxy (l'envoi côté service est vide), il n'est donc jamais disponible : renvoie null,
        /// et l'appelant télécharge directement.
        /// </summary>
        public string TryDownloadFileWithSyncProxy(ProgressTraitment tt, IOLicence.IOLicence licence, string file, string localFile, bool resume, int tries)
        {
            return null;
        }

        HttpWebRequest CreateRequest(string query, string[] args)
        {
            var url = new StringBuilder(ApiPath).Append(query).Append(query.Contains("?") ? "&" : "?").Append("output=json");
            for (int i = 0; args != null && i + 1 < args.Length; i += 2)
                url.Append('&').Append(Uri.EscapeDataString(args[i])).Append('=').Append(Uri.EscapeDataString(args[i + 1]));
            return (HttpWebRequest)GetHttpClient().GetWebRequest(url.ToString(), null);
        }
    }
}
