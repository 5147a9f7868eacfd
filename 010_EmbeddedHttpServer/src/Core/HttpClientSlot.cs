/*
 * Serves one accepted TCP connection through optional TLS and byte counting. A check of the first
 * bytes then decides between HTTP and a hand-over to the server's compatibility handler. For HTTP
 * it reads requests in a loop on the same connection: it parses the request line and headers,
 * wraps any body, lets the server process the request and sends the response, until the connection
 * ends or keep-alive stops. FinishAndQuit, Close and GetUsage can be called from other threads
 * while RunAsync runs. The volatile _FinishRequested and _Waiting flags let a stop close an idle
 * connection at once, while a busy one finishes its current request first.
 */
namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Constants;
    using LoadResources;
    using logger;
    using TemplateObjet;

    /// <summary>
    /// Une connexion acceptée par un <see cref="HttpServerSlot"/> : elle lit les requêtes HTTP les unes après les
    /// autres (connexion maintenue) et les fait traiter par le serveur. Une connexion dont les premiers octets ne sont
    /// pas une requête HTTP est confiée au serveur (<see cref="HttpServer.CompatibilityRequired"/>).
    /// </summary>
    internal class HttpClientSlot
    {
        /// <summary>
        /// Délai d'attente d'une requête sur une connexion inactive (millisecondes)
        /// </summary>
        public const int KEEP_ALIVE_TIMEOUT = 120000;

        /// <summary>
        /// Nombre maximal de lignes d'en-tête d'une requête
        /// </summary>
        public const int MAX_HEADERS = 200;

        /// <summary>
        /// Taille maximale du corps d'un formulaire lu dans les paramètres de la requête
        /// </summary>
        public const long MAX_FORM_SIZE = 10L * 1024 * 1024;

        private readonly HttpServerSlot _Slot;
        private readonly ULog _Logs;
        private readonly TcpClient _Client;
        /// <summary>
        /// Bytes of this connection only; the same counts also go to the slot and link statistics.
        /// </summary>
        private readonly IOStats _Stats = new IOStats();
        private readonly DateTime _ConnectedSince = DateTime.UtcNow;
        private DateTime _LastActivity = DateTime.UtcNow;
        private HttpClientStatus _Status = HttpClientStatus.Idle;
        private LinkType _LinkType = LinkType.WAN;
        private int _Requests;
        private string _Method;
        private string _Url;
        private string _SessionName;
        /// <summary>
        /// Set by FinishAndQuit from outside and read between the steps of RunAsync.
        /// </summary>
        private volatile bool _FinishRequested;
        /// <summary>
        /// True only while waiting for the first bytes or for a request line, so closing then cuts
        /// no request in progress.
        /// </summary>
        private volatile bool _Waiting;

        /// <summary>
        /// Adresse de l'appelant
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        public HttpClientSlot(HttpServerSlot slot, ULog logs, TcpClient client)
        {
            _Slot = slot;
            _Logs = logs;
            _Client = client;
            RemoteEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
        }

        /// <summary>
        /// Ferme la connexion
        /// </summary>
        public void Close()
        {
            // The Closing flag is set before the socket closes, so the exception this causes in
            // RunAsync is not logged.
            _Status |= HttpClientStatus.Closing;
            try
            {
                _Client.Close();
            }
            catch (Exception)
            {
                // déjà fermée
            }
        }

        /// <summary>
        /// Demande la fin de la connexion après la requête en cours ; une connexion qui attend une requête est fermée
        /// tout de suite.
        /// </summary>
        public void FinishAndQuit()
        {
            _FinishRequested = true;
            // A connection in the middle of a request is left to finish; ServeRequestAsync sees
            // the flag before the next one.
            if (_Waiting)
            {
                Close();
            }
        }

        /// <summary>
        /// Description de l'usage de la connexion
        /// </summary>
        public HttpUsage GetUsage()
        {
            return new HttpUsage()
            {
                RemoteEndPoint = RemoteEndPoint?.ToString(),
                ListenAddress = _Slot.ToString(),
                LinkType = _LinkType,
                Status = _Status,
                Method = _Method,
                Url = _Url,
                SessionName = _SessionName,
                ConnectedSince = _ConnectedSince,
                LastActivity = _LastActivity,
                Requests = _Requests,
                Readed = _Stats.Readed,
                Written = _Stats.Written,
            };
        }

        /// <summary>
        /// Sert la connexion jusqu'à sa fermeture
        /// </summary>
        public async Task RunAsync()
        {
            bool handedOver = false;
            HttpServer server = _Slot.HttpServer;
            try
            {
                _LinkType = server.GetLinkType(RemoteEndPoint.Address);
                // Applies to synchronous socket reads; the awaited reads below receive the same
                // delay as an argument.
                _Client.ReceiveTimeout = KEEP_ALIVE_TIMEOUT;
                Stream stream = _Client.GetStream();

                if (_Slot.IsSSL)
                {
                    // Without a certificate, the https connection is closed by the finally block
                    // and never answered.
                    if (server.SSLCertificate == null)
                    {
                        _Logs.Warning("connexion https refusée : aucun certificat");
                        return;
                    }
                    var ssl = new SslStream(stream, false);
                    // No client certificate is asked for and revocation is not checked; TLS 1.0 to
                    // 1.2 are accepted.
                    await ssl.AuthenticateAsServerAsync(server.SSLCertificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false).ConfigureAwait(false);
                    stream = ssl;
                }

                // Counting sits above TLS, so the counts are of decrypted bytes.
                var counted = new IOStatsStream(stream, _Stats, _Slot._IOStats, server.GetLinkStats(_LinkType));
                var reader = new HttpConnectionReader(counted);

                // Null means the peer left before enough bytes arrived.
                bool? isHttp = await SniffAsync(reader).ConfigureAwait(false);
                if (isHttp == null)
                {
                    return;
                }
                if (isHttp == false)
                {
                    // les octets déjà lus sont rendus avec le flux : le protocole binaire reprend la connexion
                    handedOver = server.OnCompatibilityRequired(new CompatibilityRequiredEventArgs(_Client, stream, reader.GetBuffered()));
                    // If the server refuses, the refusal is logged and the finally block closes
                    // the socket; if it accepts, the socket stays open for its new owner.
                    if (!handedOver)
                    {
                        _Logs.Warning("connexion fermée : ce n'est pas une requête HTTP");
                    }
                    return;
                }

                // Each call serves one request; false ends the loop and the connection.
                while (await ServeRequestAsync(server, reader, counted).ConfigureAwait(false))
                {
                }
            }
            catch (Exception ex)
            {
                // Failures caused by a requested stop or by Close are expected and not logged.
                if (!_FinishRequested && !_Status.HasFlag(HttpClientStatus.Closing))
                {
                    _Logs.Debug("connexion interrompue : {0}", ex.Message);
                }
            }
            finally
            {
                // Detach runs in every case, even after a hand-over, so the slot stops tracking
                // the connection.
                _Slot.Detach(this);
                if (!handedOver)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Lit les premiers octets : vrai s'ils commencent par une méthode HTTP suivie d'une espace, faux sinon, null
        /// si la connexion se ferme avant.
        /// </summary>
        private async Task<bool?> SniffAsync(HttpConnectionReader reader)
        {
            _Waiting = true;
            try
            {
                while (true)
                {
                    // Becomes true when the bytes so far match the start of at least one method
                    // token.
                    bool prefixOfSome = false;
                    foreach (string method in HttpServer.METHODS)
                    {
                        string token = method + " ";
                        // Compares only what has arrived: with 2 bytes buffered and a 4-byte
                        // token, 2 bytes are checked. With nothing buffered, every token matches
                        // as a prefix, so the first pass only reads.
                        int n = Math.Min(token.Length, reader.Buffered);
                        bool same = true;
                        for (int i = 0; i < n && same; i++)
                        {
                            same = reader[i] == (byte)token[i];
                        }
                        // A full token, including its space, proves HTTP.
                        if (same && n == token.Length)
                        {
                            return true;
                        }
                        prefixOfSome |= same;
                    }
                    // No token can still match, so more bytes would not change the answer.
                    if (!prefixOfSome)
                    {
                        return false;
                    }
                    // A stop request, or a fill of zero bytes because the connection ended, gives
                    // null; Close is handed to FillAsync as its callback.
                    if (_FinishRequested || await reader.FillAsync(KEEP_ALIVE_TIMEOUT, Close).ConfigureAwait(false) == 0)
                    {
                        return null;
                    }
                }
            }
            finally
            {
                _Waiting = false;
            }
        }

        /// <summary>
        /// Lit et sert une requête ; vrai si la connexion reste ouverte pour la suivante
        /// </summary>
        private async Task<bool> ServeRequestAsync(HttpServer server, HttpConnectionReader reader, Stream output)
        {
            // Back to Idle between requests, which GetUsage reports.
            _Status = HttpClientStatus.Idle;
            if (_FinishRequested)
            {
                return false;
            }

            string requestLine;
            _Waiting = true;
            try
            {
                // des lignes vides entre deux requêtes sont tolérées
                while ((requestLine = await reader.ReadLineAsync(KEEP_ALIVE_TIMEOUT, Close).ConfigureAwait(false)) == "")
                {
                }
            }
            finally
            {
                _Waiting = false;
            }
            // Null means the connection ended before a request line came.
            if (requestLine == null)
            {
                return false;
            }

            _Status = HttpClientStatus.ReadingRequest;
            _LastActivity = DateTime.UtcNow;
            _Requests++;

            string[] parts = requestLine.Split(' ');
            var headers = new HttpValues();
            string line;
            int count = 0;
            // Headers end at the first empty line. Lines without a colon, and lines past
            // MAX_HEADERS, are read but dropped.
            while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync(KEEP_ALIVE_TIMEOUT, Close).ConfigureAwait(false)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && ++count <= MAX_HEADERS)
                {
                    headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            // The connection ended inside the headers, so nothing is answered.
            if (line == null)
            {
                return false;
            }

            string version = parts.Length == 3 ? parts[2] : "";
            // Accepts three space-separated parts, an HTTP/1.x version and a target starting with
            // "/", as in "GET /index HTTP/1.1". Anything else gets 400 and the connection closes.
            if (parts.Length != 3 || !version.StartsWith("HTTP/1.") || !parts[1].StartsWith("/"))
            {
                await WriteRawAsync(output, "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false);
                return false;
            }

            _Method = parts[0];
            _Url = parts[1];
            var local = (IPEndPoint)_Client.Client.LocalEndPoint;
            // Without a Host header the local address stands in, bracketed for IPv6, giving
            // "[::1]:8080" on loopback port 8080. The port is appended only to that fallback,
            // since ?? binds looser than +.
            string host = headers["Host"] ?? (local.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + local.Address + "]" : local.Address.ToString()) + ":" + local.Port;
            Uri uri;
            // The full URI joins the slot's scheme, the host and the target; if it does not parse,
            // the answer is also 400.
            if (!Uri.TryCreate((_Slot.IsSSL ? "https://" : "http://") + host + parts[1], UriKind.Absolute, out uri))
            {
                await WriteRawAsync(output, "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false);
                return false;
            }

            string connection = (headers["Connection"] ?? "").ToLowerInvariant();
            // HTTP/1.1 stays open unless Connection holds close; HTTP/1.0 stays open only with
            // keep-alive.
            bool keepAlive = version == "HTTP/1.1" ? !connection.Contains("close") : connection.Contains("keep-alive");

            ULog logs = _Logs.CreateLogOperation(null);
            var request = new HttpRequest(server, _Method, uri, version, headers, _Slot.IsSSL, _LinkType, RemoteEndPoint, local, logs);

            HttpRequestBodyStream body = null;
            // Chunked transfer wins over Content-Length; a missing, unreadable or zero length
            // means no body.
            if ((headers["Transfer-Encoding"] ?? "").ToLowerInvariant().Contains("chunked"))
            {
                body = new HttpRequestBodyStream(reader);
            }
            else if (long.TryParse(headers["Content-Length"], out long length) && length > 0)
            {
                body = new HttpRequestBodyStream(reader, length);
            }
            if (body != null)
            {
                if ((headers["Expect"] ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    // Sent before the body is read, so a client waiting for it starts sending.
                    await WriteRawAsync(output, "HTTP/1.1 100 Continue\r\n\r\n").ConfigureAwait(false);
                }
                request.RequestBodyStream = body;

                if (request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    // les champs d'un formulaire s'ajoutent aux paramètres de l'adresse
                    var form = new MemoryStream();
                    var buffer = new byte[16384];
                    int n;
                    // The size is checked before each write, so the form stops at most one buffer
                    // (16384 bytes) past MAX_FORM_SIZE; the rest of the body stays unread until
                    // the drain below.
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0 && form.Length <= MAX_FORM_SIZE)
                    {
                        form.Write(buffer, 0, n);
                    }
                    HttpValues.ParseUrlEncoded(Encoding.UTF8.GetString(form.ToArray()), request.QueryData);
                    // The body has been consumed, so handlers see an empty stream.
                    request.RequestBodyStream = Stream.Null;
                }
            }

            if (_FinishRequested)
            {
                // A stop asked during the request makes this the last response on the connection.
                keepAlive = false;
            }
            var response = new HttpResponse(request, output, keepAlive);

            _Status = HttpClientStatus.Executing;
            // Disposed once processing ends, before the response is sent.
            using (var tt = new ProgressTraitment(LString.From("{0} {1}", _Method, uri.AbsolutePath), server.Traitment, logs))
            {
                request.Traitment = tt;
                await server.ProcessRequestAsync(response).ConfigureAwait(false);
            }
            _SessionName = request.Session?.ToString();

            _Status = HttpClientStatus.WritingResponse;
            await response.SendAsync().ConfigureAwait(false);
            _LastActivity = DateTime.UtcNow;

            // Leftover body bytes are read off so the next request line starts at the right place;
            // a closing connection skips this.
            if (body != null && response.KeepAlive)
            {
                await body.DrainAsync().ConfigureAwait(false);
            }
            // The response's flag, not the request's, decides whether another request is read.
            return response.KeepAlive;
        }

        private static Task WriteRawAsync(Stream output, string text)
        {
            // Fixed ASCII status lines, written straight to the connection without an
            // HttpResponse.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            return output.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
