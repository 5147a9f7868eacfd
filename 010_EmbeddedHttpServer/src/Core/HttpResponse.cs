namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Constants;
    using EmbeddedHttpServer.Exceptions;

    /// <summary>
    /// Réponse HTTP à une requête : les méthodes Configure* en fixent le code, le type et le corps ; elle part quand la
    /// ressource a fini son travail, ou dès la première écriture dans le flux rendu par
    /// <see cref="ConfigureResponseStream(string, HttpStatusCode, int)"/>.
    /// </summary>
    public class HttpResponse
    {
        internal static readonly byte[] CRLF = { 13, 10 };

        /// <summary>
        /// Taille à partir de laquelle un corps textuel est compressé quand la politique est <see cref="HttpZipTransferPolicy.Auto"/>
        /// </summary>
        public const int AUTO_ZIP_MIN_SIZE = 1024;

        private enum BodyKind
        {
            None,
            Bytes,
            Stream,
            File,
            Writer
        }

        private readonly Stream _Output;
        private readonly bool _Http10;
        private readonly List<KeyValuePair<string, string>> _Headers = new List<KeyValuePair<string, string>>();
        private readonly List<string> _Cookies = new List<string>();
        private BodyKind _BodyKind = BodyKind.None;
        private byte[] _BodyBytes;
        private Stream _BodyStream;
        private bool _BodyStreamCompression;
        private string _BodyFile;
        private HttpResponseOutputStream _Writer;
        private long? _ContentLength;

        /// <summary>
        /// La requête à laquelle répond cette réponse
        /// </summary>
        public HttpRequest Request { get; private set; }

        /// <summary>
        /// Code de la réponse (200 par défaut)
        /// </summary>
        public HttpStatusCode ResponseCode { get; set; } = HttpStatusCode.OK;

        /// <summary>
        /// Texte de la ligne de statut, celui du code s'il n'est pas donné
        /// </summary>
        public string ResponseStatusText { get; set; }

        /// <summary>
        /// Type du contenu de la réponse
        /// </summary>
        public string ContentType { get; set; } = HttpContentTypes.Html;

        /// <summary>
        /// Durée de mise en cache autorisée au client, en secondes (0 : pas de cache)
        /// </summary>
        public int MaxAge { get; set; }

        /// <summary>
        /// Accepter les demandes de partie de fichier (en-tête Range) pour <see cref="ConfigureResponseFile"/>
        /// </summary>
        public bool AcceptRanges { get; set; }

        /// <summary>
        /// Politique de compression du corps
        /// </summary>
        public HttpZipTransferPolicy ZipPolicy { get; set; } = HttpZipTransferPolicy.Auto;

        /// <summary>
        /// Adresse de redirection (en-tête Location)
        /// </summary>
        public string Location
        {
            get => GetHeader("Location");
            set => SetHeader("Location", value);
        }

        /// <summary>
        /// Vrai dès qu'une méthode Configure* a fixé la réponse
        /// </summary>
        public bool IsConfigured { get; private set; }

        /// <summary>
        /// Vrai quand l'en-tête de la réponse est parti : la réponse ne peut plus être changée
        /// </summary>
        public bool HeadersSent { get; private set; }

        /// <summary>
        /// Vrai si la connexion reste ouverte après cette réponse
        /// </summary>
        internal bool KeepAlive { get; set; }

        internal HttpResponse(HttpRequest request, Stream output, bool keepAlive)
        {
            Request = request;
            _Output = output;
            _Http10 = request.HttpVersion == "HTTP/1.0";
            KeepAlive = keepAlive;
        }

        #region En-têtes

        /// <summary>
        /// Fixe un en-tête de la réponse (remplace la valeur précédente ; null le retire)
        /// </summary>
        public void SetHeader(string name, string value)
        {
            _Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            if (value != null)
            {
                _Headers.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        /// <summary>
        /// Valeur d'un en-tête de la réponse, null s'il n'est pas fixé
        /// </summary>
        public string GetHeader(string name)
        {
            return _Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// Envoie un cookie au client, valable pour tout le site
        /// </summary>
        public void SetCookie(string name, string value)
        {
            _Cookies.Add(name + "=" + value + "; Path=/; HttpOnly" + (Request.IsSSL ? "; Secure" : ""));
        }

        /// <summary>
        /// Propose au client d'enregistrer le corps sous ce nom de fichier
        /// </summary>
        public void SetContentDisposition(string filename)
        {
            SetHeader("Content-Disposition", "attachment; filename=\"" + filename.Replace("\"", "") + "\"; filename*=UTF-8''" + Uri.EscapeDataString(filename));
        }

        #endregion

        #region Configuration de la réponse

        private void Configure(HttpStatusCode code, string contentType, BodyKind kind)
        {
            if (HeadersSent)
            {
                throw new InvalidOperationException("la réponse est déjà partie");
            }
            _Writer = null;
            _BodyStream?.Dispose();
            _BodyStream = null;
            _BodyBytes = null;
            _BodyFile = null;
            ResponseCode = code;
            if (contentType != null)
            {
                ContentType = contentType;
            }
            _BodyKind = kind;
            IsConfigured = true;
        }

        /// <summary>
        /// Réponse sans corps avec le code donné (texte facultatif en corps)
        /// </summary>
        public void ConfigureResponse(HttpStatusCode code, string text = null)
        {
            if (text == null)
            {
                Configure(code, null, BodyKind.None);
            }
            else
            {
                ConfigureResponseString(text, HttpContentTypes.TextPlain, code);
            }
        }

        /// <summary>
        /// Réponse dont le corps est un texte, encodé en UTF-8
        /// </summary>
        public void ConfigureResponseString(string content, string contentType = HttpContentTypes.Html, HttpStatusCode code = HttpStatusCode.OK)
        {
            Configure(code, contentType, BodyKind.Bytes);
            _BodyBytes = Encoding.UTF8.GetBytes(content ?? "");
        }

        /// <summary>
        /// Réponse dont le corps est un texte, encodé en UTF-8
        /// </summary>
        public void ConfigureResponseString(StringBuilder content, string contentType = HttpContentTypes.Html, HttpStatusCode code = HttpStatusCode.OK)
        {
            ConfigureResponseString(content?.ToString(), contentType, code);
        }

        /// <summary>
        /// Réponse dont le corps est un tableau d'octets
        /// </summary>
        public void ConfigureResponseBytes(byte[] content, string contentType, HttpStatusCode code = HttpStatusCode.OK)
        {
            Configure(code, contentType, BodyKind.Bytes);
            _BodyBytes = content;
        }

        /// <summary>
        /// Réponse dont le corps est lu dans un flux, fermé après l'envoi
        /// </summary>
        /// <param name="source">flux à envoyer</param>
        /// <param name="contentType">type du contenu</param>
        /// <param name="code">code de la réponse</param>
        /// <param name="allowCompression">faux pour ne jamais compresser ce contenu</param>
        public void ConfigureResponseStream(Stream source, string contentType, HttpStatusCode code = HttpStatusCode.OK, bool allowCompression = true)
        {
            Configure(code, contentType, BodyKind.Stream);
            _BodyStream = source;
            _BodyStreamCompression = allowCompression;
        }

        /// <summary>
        /// Réponse dont le corps est écrit par l'appelant dans le flux rendu. L'en-tête part à la première écriture :
        /// les en-têtes peuvent encore être fixés jusque-là. Fermer le flux termine la réponse.
        /// </summary>
        /// <param name="contentType">type du contenu</param>
        /// <param name="code">code de la réponse</param>
        /// <param name="maxAge">durée de mise en cache autorisée au client, en secondes</param>
        public Stream ConfigureResponseStream(string contentType, HttpStatusCode code = HttpStatusCode.OK, int maxAge = 0)
        {
            Configure(code, contentType, BodyKind.Writer);
            MaxAge = maxAge;
            if (_Http10)
            {
                KeepAlive = false;
            }
            _Writer = new HttpResponseOutputStream(this, _Output, !_Http10);
            return _Writer;
        }

        /// <summary>
        /// Réponse dont le corps est un fichier
        /// </summary>
        /// <param name="filename">chemin du fichier</param>
        /// <param name="contentType">type du contenu, déduit de l'extension du fichier s'il n'est pas donné</param>
        /// <param name="code">code de la réponse</param>
        /// <param name="maxAge">durée de mise en cache autorisée au client, en secondes</param>
        public void ConfigureResponseFile(string filename, string contentType = null, HttpStatusCode code = HttpStatusCode.OK, int maxAge = 0)
        {
            if (!File.Exists(filename))
            {
                throw new HttpErrorException(HttpStatusCode.NotFound);
            }
            Configure(code, contentType ?? HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(filename)), BodyKind.File);
            _BodyFile = filename;
            MaxAge = maxAge;
        }

        /// <summary>
        /// Demande au client de s'identifier (401, identification HTTP Basic)
        /// </summary>
        /// <param name="message">texte de la réponse</param>
        /// <param name="realm">domaine d'identification, le nom du serveur s'il n'est pas donné</param>
        public void ConfigureResponseAuth(string message, string realm = null)
        {
            ConfigureResponseString(message, HttpContentTypes.TextPlain, HttpStatusCode.Unauthorized);
            SetHeader("WWW-Authenticate", "Basic realm=\"" + (realm ?? Request.HttpServer.Name).Replace("\"", "") + "\", charset=\"UTF-8\"");
        }

        /// <summary>
        /// Redirige le client vers une autre adresse
        /// </summary>
        /// <param name="url">adresse de destination</param>
        /// <param name="permanent">vrai pour une redirection permanente (301), temporaire sinon (302)</param>
        public void ConfigureResponseRedirection(string url, bool permanent = false)
        {
            Configure(permanent ? HttpStatusCode.MovedPermanently : HttpStatusCode.Found, null, BodyKind.None);
            Location = url;
        }

        /// <summary>
        /// Redirige le client vers la même adresse en https
        /// </summary>
        /// <param name="permanent">vrai pour une redirection permanente (301), temporaire sinon (302)</param>
        public void ConfigureResponseRedirectToSSL(bool permanent = false)
        {
            ConfigureResponseRedirection(GetSSLRedirectURL(), permanent);
        }

        /// <summary>
        /// Réponse d'erreur : le code d'une <see cref="HttpErrorException"/>, 500 pour les autres exceptions ; le
        /// message de l'erreur en corps.
        /// </summary>
        public void ConfigureResponseError(Exception ex)
        {
            var code = (ex as HttpErrorException)?.ErrorCode ?? HttpStatusCode.InternalServerError;
            ConfigureResponseString(ex.Message, HttpContentTypes.TextPlain, code);
        }

        /// <summary>
        /// Indique au client la date de modification du fichier ; si la copie du client est à jour, configure une
        /// réponse 304 et rend vrai.
        /// </summary>
        public bool AssureNotModifiedOnResourceFromFilename(string filename)
        {
            if (!File.Exists(filename))
            {
                return false;
            }
            DateTime lastWrite = File.GetLastWriteTimeUtc(filename);
            lastWrite = new DateTime(lastWrite.Ticks - lastWrite.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            SetHeader("Last-Modified", lastWrite.ToString("r", CultureInfo.InvariantCulture));

            string since = Request.Headers["If-Modified-Since"];
            if (since != null && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime sinceDate)
                && lastWrite <= sinceDate)
            {
                ConfigureResponse(HttpStatusCode.NotModified);
                return true;
            }
            return false;
        }

        #endregion

        #region SSL

        /// <summary>
        /// Port https à utiliser pour joindre ce serveur : celui de la connexion si elle est chiffrée, sinon le port
        /// https écouté qui vaut le port de la connexion + 443, ou à défaut le premier port https écouté.
        /// </summary>
        public int GetSSLPort()
        {
            int port = Request.LocalEndpoint?.Port ?? Request.URI.Port;
            if (Request.IsSSL)
            {
                return port;
            }

            var ssl = Request.HttpServer.CurrentlyListenOn.Where(d => d.SSL).ToList();
            if (ssl.Any(d => d.Port == port + 443) || ssl.Count == 0)
            {
                return port + 443;
            }
            return ssl[0].Port;
        }

        /// <summary>
        /// La même adresse que celle de la requête, en https
        /// </summary>
        public string GetSSLRedirectURL()
        {
            return "https://" + Request.URI.Host + ":" + GetSSLPort() + Request.URI.PathAndQuery;
        }

        #endregion

        #region Envoi

        private bool WantsZip(long length, bool allowed)
        {
            if (!allowed || ZipPolicy == HttpZipTransferPolicy.Never || !(Request.Headers["Accept-Encoding"] ?? "").ToLowerInvariant().Contains("gzip"))
            {
                return false;
            }
            if (ZipPolicy == HttpZipTransferPolicy.Always)
            {
                return true;
            }
            string type = (ContentType ?? "").ToLowerInvariant();
            return length >= AUTO_ZIP_MIN_SIZE && (type.StartsWith("text/") || type.Contains("json") || type.Contains("xml") || type.Contains("javascript"));
        }

        /// <summary>
        /// Envoie la ligne de statut et les en-têtes, une seule fois
        /// </summary>
        internal void SendHeaders()
        {
            if (HeadersSent)
            {
                return;
            }
            HeadersSent = true;

            var head = new StringBuilder();
            head.Append(_Http10 ? "HTTP/1.0 " : "HTTP/1.1 ").Append((int)ResponseCode).Append(' ')
                .Append((ResponseStatusText ?? HttpStatusText(ResponseCode)).Replace("\r", " ").Replace("\n", " ")).Append("\r\n");
            head.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            head.Append("Server: ").Append(Request.HttpServer.Name).Append("\r\n");
            if (_BodyKind != BodyKind.None || ResponseCode >= HttpStatusCode.BadRequest)
            {
                head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            }
            if (_ContentLength.HasValue)
            {
                head.Append("Content-Length: ").Append(_ContentLength.Value).Append("\r\n");
            }
            else if (_BodyKind == BodyKind.Writer && !_Http10)
            {
                head.Append("Transfer-Encoding: chunked\r\n");
            }
            head.Append("Cache-Control: ").Append(MaxAge > 0 ? "max-age=" + MaxAge : "no-cache").Append("\r\n");
            head.Append("Connection: ").Append(KeepAlive ? "keep-alive" : "close").Append("\r\n");
            foreach (var h in _Headers)
            {
                head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            }
            foreach (var c in _Cookies)
            {
                head.Append("Set-Cookie: ").Append(c).Append("\r\n");
            }
            head.Append("\r\n");

            byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
            _Output.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Envoie la réponse telle qu'elle est configurée, ou termine celle qui est en cours d'écriture
        /// </summary>
        internal async Task SendAsync()
        {
            if (_BodyKind == BodyKind.Writer)
            {
                _Writer.Dispose();
                return;
            }
            if (HeadersSent)
            {
                return;
            }

            bool head = Request.Method == HttpServer.METHOD_HEAD;
            switch (_BodyKind)
            {
                case BodyKind.None:
                    _ContentLength = ResponseCode == HttpStatusCode.NotModified ? (long?)null : 0;
                    SendHeaders();
                    break;

                case BodyKind.Bytes:
                    byte[] body = _BodyBytes ?? new byte[0];
                    if (WantsZip(body.Length, true))
                    {
                        body = Zip(body);
                    }
                    _ContentLength = body.Length;
                    SendHeaders();
                    if (!head)
                    {
                        await _Output.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                    }
                    break;

                case BodyKind.Stream:
                    using (Stream source = _BodyStream)
                    {
                        _BodyStream = null;
                        if (source.CanSeek && !WantsZip(source.Length - source.Position, _BodyStreamCompression))
                        {
                            await SendFromStreamAsync(source, source.Length - source.Position, head).ConfigureAwait(false);
                        }
                        else
                        {
                            // longueur inconnue ou compression : le contenu est lu entièrement avant l'envoi
                            var ms = new MemoryStream();
                            await source.CopyToAsync(ms).ConfigureAwait(false);
                            byte[] data = ms.ToArray();
                            if (WantsZip(data.Length, _BodyStreamCompression))
                            {
                                data = Zip(data);
                            }
                            _ContentLength = data.Length;
                            SendHeaders();
                            if (!head)
                            {
                                await _Output.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
                            }
                        }
                    }
                    break;

                case BodyKind.File:
                    using (var file = new FileStream(_BodyFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        long start = 0;
                        long length = file.Length;
                        if (AcceptRanges)
                        {
                            SetHeader("Accept-Ranges", "bytes");
                            if (TryGetRange(file.Length, out start, out long end))
                            {
                                length = end - start + 1;
                                ResponseCode = HttpStatusCode.PartialContent;
                                SetHeader("Content-Range", "bytes " + start + "-" + end + "/" + file.Length);
                                file.Seek(start, SeekOrigin.Begin);
                            }
                        }
                        await SendFromStreamAsync(file, length, head).ConfigureAwait(false);
                    }
                    break;
            }
            await _Output.FlushAsync().ConfigureAwait(false);
        }

        private async Task SendFromStreamAsync(Stream source, long length, bool head)
        {
            _ContentLength = length;
            SendHeaders();
            if (head)
            {
                return;
            }
            var buffer = new byte[65536];
            while (length > 0)
            {
                int n = await source.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, length)).ConfigureAwait(false);
                if (n == 0)
                {
                    break;
                }
                await _Output.WriteAsync(buffer, 0, n).ConfigureAwait(false);
                length -= n;
            }
        }

        /// <summary>
        /// Lit une demande de partie (Range: bytes=début-fin) ; faux si elle est absente ou hors du fichier
        /// </summary>
        private bool TryGetRange(long fileLength, out long start, out long end)
        {
            start = 0;
            end = fileLength - 1;
            string range = Request.Headers["Range"];
            if (range == null || !range.StartsWith("bytes=") || range.Contains(","))
            {
                return false;
            }
            string[] parts = range.Substring(6).Split('-');
            if (parts.Length != 2)
            {
                return false;
            }
            if (parts[0] == "")
            {
                // les N derniers octets
                if (!long.TryParse(parts[1], out long suffix) || suffix <= 0)
                {
                    return false;
                }
                start = Math.Max(0, fileLength - suffix);
            }
            else
            {
                if (!long.TryParse(parts[0], out start) || (parts[1] != "" && !long.TryParse(parts[1], out end)))
                {
                    return false;
                }
                end = Math.Min(end, fileLength - 1);
            }
            return start <= end && start < fileLength;
        }

        private byte[] Zip(byte[] data)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
            {
                gz.Write(data, 0, data.Length);
            }
            SetHeader("Content-Encoding", "gzip");
            SetHeader("Vary", "Accept-Encoding");
            return ms.ToArray();
        }

        /// <summary>
        /// Texte standard d'un code HTTP (« Not Found » pour 404...)
        /// </summary>
        internal static string HttpStatusText(HttpStatusCode code)
        {
            string name = code.ToString();
            var text = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && text.Length > 0)
                {
                    text.Append(' ');
                }
                text.Append(c);
            }
            return text.ToString();
        }

        #endregion
    }
}
