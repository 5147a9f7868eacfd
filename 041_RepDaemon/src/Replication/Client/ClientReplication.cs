/*
 * Client for a replication REST API built on HttpWebRequest, with a sync and an async variant of
 * every call. Credentials are set by SetSessionToken, SetCredentials or SetPinnedCertificate. In
 * shared-key mode, the first API call runs Authenticate. It fetches a proof from the server,
 * checks that proof as an HMAC of the TLS certificate thumbprint seen during the handshake, then
 * swaps in an API-key header pinned to that thumbprint. Each API method builds its URL with
 * GetCompleteURL, configures the request, adds the current auth header, writes a body or streams
 * data, and hands the response to the HandleHttp helpers, which turn a received non-200 status
 * into ApiException. Init must run, directly or through a host constructor, before any call, and
 * _AuthRequestInfo and _AuthInfo are shared by every call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using TemplateObjet.API;
using RepDaemon.Replication.Api.Models;

namespace RepDaemon.Replication.Client
{
    /// <summary>
    /// Dispose only goes through Close to reset the init flag; every request, response and stream
    /// is created and disposed inside the call that uses it, so nothing else is held between calls.
    /// </summary>
    public class ClientReplication : RepClient.Api.IApiClient, IDisposable
    {
        private bool _Inited = false;
        /// <summary>
        /// Scheme, host and port of the server plus GetRootPath, set by Init; GetCompleteURL builds
        /// every URL from it and CustomCertificateValidation compares its host and port with the
        /// request's.
        /// </summary>
        private Uri _BaseUrl = null;
        /// <summary>
        /// One serializer, created by Init, is used for JSON bodies, non-primitive query values,
        /// responses and error payloads, so it is null until Init has run.
        /// </summary>
        private JsonSerializer _Serializer = null;
        /// <summary>
        /// Non-null means a shared-key login is pending and the next API call must run Authenticate
        /// first; SetCredentials with a key sets it, while SetSessionToken, SetCredentials without
        /// a key and a successful authentication clear it.
        /// </summary>
        private AuthRequestInfo _AuthRequestInfo = null;
        /// <summary>
        /// Header name and value added to each API request, plus the thumbprint the certificate
        /// callback accepts on requests other than the shared-key proof.
        /// </summary>
        private AuthInfo _AuthInfo = null;
        /// <summary>
        /// When non-null, Authenticate asks it for the proof URL instead of building the default
        /// SharedKeyProof URL.
        /// </summary>
        private AuthenticateURLGetter GetAuthenticateCallback = null;
        /// <summary>
        /// Initial and maximum count of 1, so only one Authenticate or AuthenticateAsync body runs
        /// at a time; sync Wait and async WaitAsync use the same semaphore, so the two variants
        /// also exclude each other.
        /// </summary>
        private System.Threading.SemaphoreSlim _AuthMutex = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Absolute path, so Init keeps only the scheme, host and port of the host Uri and replaces
        /// any path it had.
        /// </summary>
        public string GetRootPath() { return "/api/Replication"; }
        private string _UserAgent = "Vega API-Rester v1";
        /// <summary>
        /// In milliseconds (600000 here); each request takes Timeout and ReadWriteTimeout from it
        /// unless apiArgs.Timeout overrides them for that call.
        /// </summary>
        private int _DefaultTimeout = 10 * 60 * 1000; // 10 minutes
        /// <summary>
        /// Only assigned here, so every API request installs CustomCertificateValidation.
        /// </summary>
        private bool _CustomCertValidation = true;
        /// <summary>
        /// Header carrying uid/secret; Authenticate looks for this name, with X-API-Token, to keep
        /// credential headers off the proof request.
        /// </summary>
        private string _HttpHeaderApiKey = "X-API-Key";

        private delegate string AuthenticateURLGetter(AuthRequestInfo info);

        /// <summary>
        /// Header and Value are added verbatim to requests, and a null Value makes the API methods
        /// add no header at all; AuthorizedCertThumbprint is compared with the uppercase hex hash
        /// of the server certificate, so a null thumbprint matches no certificate.
        /// </summary>
        private class AuthInfo
        {
            public string Header;
            public string Value;
            public string AuthorizedCertThumbprint;

            public AuthInfo(string header, string value, string authorizedCertThumbprint = null)
            {
                this.Header = header;
                this.Value = value;
                this.AuthorizedCertThumbprint = authorizedCertThumbprint;
            }
        }

        /// <summary>
        /// State of a pending shared-key login: SharedKey is the decoded HMAC key, Guid goes out as
        /// the guid query argument of the proof, Guid and Secret form the X-API-Key value after
        /// success, and CertificateThumbprint is filled by the certificate callback during the
        /// proof handshake.
        /// </summary>
        private class AuthRequestInfo
        {
            public byte[] SharedKey;
            public string Guid;
            public string Secret;
            public string CertificateThumbprint;
        }


#region Constructor

        /// <summary>
        /// Leaves _BaseUrl and _Serializer null; Init must be called before any API method.
        /// </summary>
        public ClientReplication() { }

        /// <summary>
        /// Init computes the base URL at once, so the client is ready for credentials and calls.
        /// </summary>
        public ClientReplication(Uri host) : this()
        {
            Init(host);
        }

        /// <summary>
        /// new Uri throws UriFormatException for a relative or malformed string before Init is
        /// reached.
        /// </summary>
        public ClientReplication(string host) : this(new Uri(host)) { }

        #endregion
#region Closer

        /// <summary>
        /// Nothing is disposed besides the flag reset; the semaphore is left as is.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Only resets the flag; credentials, auth state and the serializer are kept.
        /// </summary>
        private void Close()
        {
            if (_Inited)
            {
                _Inited = false;
            }
        }

        #endregion

        #region Init - Auth

        /// <summary>
        /// Can be called again to change host: Close runs first, and _AuthInfo and _AuthRequestInfo
        /// are not touched, so a token, credentials or a pinned thumbprint set for the previous
        /// host remain in force.
        /// </summary>
        public void Init(Uri host)
        {
            Close();
            // Throws if host is a relative Uri, since a base Uri must be absolute.
            this._BaseUrl = new Uri(host, GetRootPath());
            _Serializer = new JsonSerializer();
            // DateTime values in JSON bodies and in non-primitive query values are written as ISO
            // 8601 strings; the next setting makes properties holding default values (0, false,
            // null) still appear in every serialized body.
            _Serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            // Ne jamais changer cela
            _Serializer.DefaultValueHandling = DefaultValueHandling.Include;

            _Inited = true;
        }

        /// <summary>
        /// Change le temps d'attente maximum pour les opérations
        /// </summary>
        /// <param name="ts">Temps max, ou null pour défaut 10 minutes</param>
        public void SetTimeout(TimeSpan? ts)
        {
            // Convert.ToInt32 rounds TotalMilliseconds, e.g. 90 seconds gives 90000; a span above
            // Int32.MaxValue milliseconds (about 24.8 days) throws OverflowException and keeps the
            // old value. Only requests created afterwards use the new value.
            if (ts.HasValue)
                _DefaultTimeout = Convert.ToInt32(ts.Value.TotalMilliseconds);
            else
                _DefaultTimeout = 10 * 60 * 1000; //10 mn
        }

        
        /// <summary>
        /// Indique que le client disposes d'un jeton de session HTTP
        /// Généralement combiné avec le protocole HTTPS.
        /// Pas de re-auth automatique en cas d'échec
        /// </summary>
        /// <param name="token"></param>
        public void SetSessionToken(string token)
        {
            // Dropping the pending login means no proof request is made. The new AuthInfo has no
            // thumbprint and replaces any earlier pin, so over https the certificate callback
            // rejects the server unless SetPinnedCertificate is called after this.
            _AuthRequestInfo = null;
            _AuthInfo = new AuthInfo("X-API-Token", token);
        }

        /// <summary>
        /// Permet de spécifier des credentials uid + pwd
        /// Pwd sera encrypté en AES256 avec le sharedkey
        /// Gardera la source du secret en mémoire.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="secret"></param>
        /// <param name="sharedKey"></param>
        public void SetCredentials(string uid, string secret, string sharedKey = null)
        {
            // HTTP -> jamais SharedKEy
            if (_BaseUrl != null && _BaseUrl.Scheme == "http")
                sharedKey = null;

            // Over https, or before Init when _BaseUrl is still null, a key keeps the login
            // pending: nothing is sent now, _AuthInfo is left as it was, and the next API call
            // authenticates. Convert.FromBase64String throws FormatException for a key that is not
            // valid base64.
            if (sharedKey != null)
            {
                _AuthRequestInfo = new AuthRequestInfo()
                {
                    Guid = uid,
                    Secret = secret,
                    SharedKey = Convert.FromBase64String(sharedKey),
                };
            }
            else
            {
                // Without a key, no proof exchange takes place and the uid/secret pair is sent on
                // every request.
                _AuthRequestInfo = null;
                // Example: uid "a" and secret "b" give the header value "a/b".
                var tmp = uid + "/" + secret;
                // No thumbprint is bound here, so over https the certificate callback accepts the
                // server only if SetPinnedCertificate is called afterwards, since that call
                // updates this AuthInfo.
                _AuthInfo = new AuthInfo(_HttpHeaderApiKey, tmp, null);
            }
        }

        /// <summary>
        /// Cette méthode sert de callback à tous les appels HTTPS pour :
        /// - s'assurer qu'il s'agit bien d'un appel à l'url du serveur (et pas TIERS)
        /// - pendant l'auth, récupérer la thumbprint pour ensuite la binder aux opérations ultérieures
        /// - (étape 2) ensuite, s'assurer que la thumbprint de la connexion reste la même
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool CustomCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // With a per-request callback the sender is the HttpWebRequest; any other sender falls
            // through to false.
            HttpWebRequest req = sender as HttpWebRequest;
            // A request to any host or port other than _BaseUrl's is rejected here, including a
            // proof URL returned by GetAuthenticateCallback that points elsewhere.
            if (req != null && req.RequestUri.Host == _BaseUrl.Host && req.RequestUri.Port == _BaseUrl.Port) // VERIFICATION URL RECEVEUR !
            {
                // URL du endpoint light, on sauvegarde la thumbprint pour le passer au Endpoint suivant (dépôt de la clé XPN)
                // Attention : Il ne faut pas binder le certificat pour se prémunir contre les renouvellement automatiques (scénario trop courant ! (let's encrypt))
                if (req.RequestUri.AbsolutePath == "/api/Core/App/SharedKeyProof")
                {
                    // The thumbprint is written on the very info object Authenticate holds in its
                    // local variable, and read back after the response. With no login pending,
                    // nothing is stored.
                    var auth = _AuthRequestInfo;
                    if (auth != null)
                    {
                        // The uppercase hex string is both what SetPinnedCertificate comparisons
                        // expect and the exact HMAC input Authenticate checks, so the server must
                        // compute its proof over the uppercase form of the 40-character SHA-1
                        // hash.
                        auth.CertificateThumbprint = certificate.GetCertHashString().ToUpper(); // Il ya a temps un CORE BUG PLUGIN Serveur qui lowercase les endpoints...
                    }
                    // The proof endpoint is accepted whatever sslPolicyErrors says; trust for it
                    // is decided afterwards by the HMAC check in Authenticate.
                    return true;
                }
                else // En mode normal, on contrôle la thumbprint 
                {
                    // Outside the proof endpoint, trust depends only on the thumbprint match and
                    // sslPolicyErrors is never consulted: a pinned self-signed certificate passes
                    // and an unpinned CA-signed one fails.
                    var auth = _AuthInfo;
                    if (auth != null && auth.AuthorizedCertThumbprint == certificate.GetCertHashString().ToUpper())
                        return true;
                }
            }

            // A false result makes HttpWebRequest raise a WebException with no Response, so the
            // API methods' catch blocks rethrow it unchanged.
            return false;
        }
        #endregion

        /// <summary>
        /// The token is only used to wait for the semaphore, where cancellation throws
        /// OperationCanceledException; once the proof request starts, it no longer applies.
        /// </summary>
        private void Authenticate(CancellationToken ct = default(CancellationToken))
        {
            _AuthMutex.Wait(ct);
            try
            {
                // Read again under the semaphore: a caller that waited while another finished the
                // login finds null and returns, and finally still releases the semaphore.
                var info = _AuthRequestInfo;
                if (info == null)
                    return;  // syncrhonized (AuthMutex)

                // The leading slash makes GetCompleteURL drop /api/Replication, so the request
                // path is exactly the one CustomCertificateValidation recognizes, with the query
                // ?&guid= followed by the escaped uid.
                HttpWebRequest request = WebRequest.CreateHttp(GetAuthenticateCallback != null ? GetAuthenticateCallback(info) : GetCompleteURL("/api/Core/App/SharedKeyProof", new QueryArg[] { new QueryArg() { Name = "guid", Value = info.Guid } }));

                // Configurer la request
                request.Timeout = _DefaultTimeout;
                // apiArgs are not applied to the proof request, so only _DefaultTimeout bounds it.
                request.ReadWriteTimeout = _DefaultTimeout;
                request.UserAgent = _UserAgent;
                request.Accept = "application/json";
                request.KeepAlive = false;
                // Redirects are not followed, so the proof must come from the URL whose path the
                // certificate callback matches.
                request.AllowAutoRedirect = false;
                //
                // No validation before https connexion so that we can read the other certificate
                // 
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
                // Fin HTTPS Chain Validation
                var current = _AuthInfo;
                if (current != null && current.Header != _HttpHeaderApiKey && current.Header != "X-API-Token")
                {
                    // A header that carries no credential, such as a pinned placeholder, is also
                    // sent on the proof request. An earlier key or token is not.
                    request.Headers.Add(current.Header, current.Value);
                }
                request.Method = "GET";
                // Acquisition du flux d'entrée

                string appChallenge = null;
                // A WebException thrown here is not caught, and the API methods call Authenticate
                // before their try block, so it reaches their caller unconverted; the login stays
                // pending and the next call retries.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // A 200 body is returned as raw text; any other status that reaches here
                    // becomes ApiException.
                    appChallenge = this.HandleHttpResponseString(response, null);
                }
                // An empty body or the JSON literal null means the server does not know the guid.
                if (appChallenge == null || appChallenge == "" || appChallenge == "null")
                    throw new Exception("L'identifiant n'a pas été reconnu par le service");

                // The field is read again while the checks below use the local info captured at
                // the start.
                if (_AuthRequestInfo != null)
                {
                    // Null means the callback never ran for this request's TLS handshake, so no
                    // thumbprint is available to verify.
                    if (info.CertificateThumbprint == null)
                        throw new Exception("Impossible de lire le certificat distant !");

                    // If we connected in SharedKey mode, we verify the validity of the remote certificate and keep it in memory
                    using (HMACSHA256 hmac = new HMACSHA256(info.SharedKey))
                    {
                        // The raw body, not JSON-decoded, must equal the base64 of HMAC-SHA256
                        // keyed with SharedKey over the UTF-8 bytes of the uppercase thumbprint: a
                        // 32-byte MAC, so 44 characters. A quoted JSON string would not match.
                        if (appChallenge != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(info.CertificateThumbprint))))
                            throw new Exception("Le certificat présenté par le service n'est pas homologué !");
                    }

                    // Replace the token in memory
                    _AuthInfo = new AuthInfo("X-API-Key", info.Guid + "/" + info.Secret, info.CertificateThumbprint);
                }

                // Only reached on success; every throw above leaves the login pending. The
                // AuthInfo built just before replaces any earlier token, credentials or pin with
                // the thumbprint proven here.
                _AuthRequestInfo = null;
            }
            finally
            {
                // Runs on the early return and on every exception, so a failed login never blocks
                // later ones.
                _AuthMutex.Release();
            }
        }

        #region Http Client - Helpers            

        /// <summary>
        /// Name/value pair for GetCompleteURL; a pair whose Value is null is left out of the URL
        /// entirely.
        /// </summary>
        protected class QueryArg
        {
            public string Name;
            public object Value;

            /// <summary>
            /// Branch order matters: string and DateTime are tested before the non-primitive case,
            /// otherwise a string would gain JSON quotes. DateTime uses an invariant pattern with
            /// milliseconds and a zzz offset such as +02:00.
            /// </summary>
            public string GetValueString(JsonSerializer serializer)
            {
                if (Value == null)
                {
                    // Not reached from GetCompleteURL, which skips null values before calling
                    // this.
                    return "";
                }
                else if (Value is String)
                {
                    return Value as String;
                }
                else if (Value is DateTime)
                {
                    // ISO 8601, RFC3339 datetime avec TZ
                    return ((DateTime)Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", DateTimeFormatInfo.InvariantInfo);
                }
                else if (!Value.GetType().IsPrimitive)
                {
                    // Enums, decimal, Guid and objects go through the serializer: an enum without
                    // a string converter becomes its number, and a Guid keeps its JSON quotes
                    // before being escaped.
                    var sb = new StringBuilder();
                    serializer.Serialize(new StringWriter(sb), Value);
                    return sb.ToString();
                }
                else // Primtive
                {
                    // Invariant culture keeps a dot as decimal separator, e.g. 3.5 gives "3.5" and
                    // true gives "True".
                    return Convert.ToString(Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// A relative endpoint is appended under the base path; an endpoint starting with "/" is
        /// resolved against _BaseUrl, keeping only its scheme, host and port.
        /// </summary>
        private string GetCompleteURL(string endpoint, QueryArg[] args = null)
        {
            var srb = new StringBuilder();
            if (!endpoint.StartsWith("/"))
            {
                // only concatenate the endpoint
                srb.Append(_BaseUrl);
                // The base path /api/Replication has no trailing slash, so with this root a "/" is
                // always inserted between base and endpoint.
                if (!_BaseUrl.AbsolutePath.EndsWith("/"))
                    srb.Append("/");
                srb.Append(endpoint);
            }
            else
            {
                // absolute path
                srb.Append(new Uri(_BaseUrl, endpoint).ToString());
            }

            // "?" is added unless the endpoint already has one, then each kept pair is prefixed by
            // "&". attachmentId 42 gives "?&attachmentId=42", and two pairs give
            // "?&noOperation=5&priority=" followed by the enum number. If every value is null, the
            // URL ends with a bare "?".
            if (args != null && args.Length > 0)
            {
                // Construire la query string, ouch
                if (!endpoint.Contains("?"))
                    srb.Append("?");
                foreach (var arg in args)
                {
                    if (arg.Value != null)
                    {
                        srb.Append("&");
                        // Both name and value are percent-escaped, e.g. "a b" becomes "a%20b" and
                        // "/" becomes "%2F".
                        srb.Append(Uri.EscapeDataString(arg.Name));
                        srb.Append("=");
                        srb.Append(Uri.EscapeDataString(arg.GetValueString(_Serializer)));
                    }
                }
            }

            return srb.ToString();
        }

        /// <summary>
        /// The wrapper is disposed once the callback returns, which closes the request stream and
        /// completes the body before the caller asks for the response. A null callback writes
        /// nothing and sets no content type.
        /// </summary>
        protected void SendRequestStream(HttpWebRequest request, SendStreamCallback callback)
        {
            if (callback != null)
            {
                using (var args = new SendStreamCallbackArgs(request))
                    callback(args);
            }
        }

        /// <summary>
        /// Called after all headers are set, because HttpWebRequest refuses header changes once the
        /// request stream is opened. A null object only sets the content type and writes no body.
        /// </summary>
        protected void SendRequestBody(HttpWebRequest request, Object obj)
        {
            if (obj == null)
            {
                request.ContentType = "application/json";
            }
            else if (obj is string)
            {
                // Strings are sent as plain text, not as JSON string literals.
                request.ContentType = "text/plain; charset=utf-8";
                using (Stream stream = request.GetRequestStream())
                {
                    var bodyBytes = Encoding.UTF8.GetBytes(obj as string);
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }
            else if (!obj.GetType().IsPrimitive)
            {
                // UTF8Encoding(false) writes no byte-order mark ahead of the JSON.
                request.ContentType = "application/json; charset=utf-8";
                using (Stream stream = request.GetRequestStream())
                using (var sw = new StreamWriter(stream, new UTF8Encoding(false)))
                    _Serializer.Serialize(sw, obj);
            }
            else
            {
                // primtives, à la main notemment pour conserver les chiffres à virgule (json.net sérialise avec séparateur capricieux, pas top)
                using (Stream stream = request.GetRequestStream())
                {
                    // This branch sets no ContentType; the value is written as invariant text,
                    // e.g. 2.5 as "2.5".
                    var bodyBytes = Encoding.UTF8.GetBytes(Convert.ToString(obj, CultureInfo.InvariantCulture));
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }   
            }
        }

        /// <summary>
        /// Null means no HTTP response exists, e.g. a TLS or connection failure, and callers then
        /// rethrow their original exception. Any status other than 200, including 201 or 204,
        /// raises ApiException.
        /// </summary>
        private void HandleHttpErrors(HttpWebResponse httpResponse)
        {
            if (httpResponse == null)
                return;
            if (httpResponse.StatusCode != HttpStatusCode.OK) // .Created, .NoContent
            {
                string msg = string.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);
                string rbody;
                using (Stream bodyStream = httpResponse.GetResponseStream())
                using (StreamReader bodyReader = new StreamReader(bodyStream))
                    rbody = bodyReader.ReadToEnd();


                // A body starting with "{" is parsed as RestApiError and its Message appended;
                // JSON that does not parse makes Json.NET throw its own exception instead.
                // Otherwise the raw text is appended, e.g. "Le serveur a renvoyé une erreur 404 :
                // Not found".
                if (rbody.StartsWith("{"))
                {
                    var details = _Serializer.Deserialize<RestApiError>(new JsonTextReader(new StringReader(rbody)));
                    throw new ApiException(httpResponse.StatusCode, msg + " : " + details.Message, details);
                }
                else
                    throw new ApiException(httpResponse.StatusCode, msg + " : " + rbody, null);

            }
        }

        private void FillTransferInfo(RestJsonApiResponseInfo xferInfo, HttpWebResponse httpResponse)
        {
            // Runs before status handling on the success path, so the caller sees headers even
            // when ApiException follows; a response carried by a WebException does not get here.
            xferInfo.Headers = httpResponse.Headers;
        }

        /// <summary>
        /// The status is checked before reading, so only 200 bodies are returned.
        /// </summary>
        private string HandleHttpResponseString(HttpWebResponse httpResponse, RestJsonApiArgs args)
        {
            // Contenu HTTP
            HandleHttpErrors(httpResponse); // Gestion énormes erreurs

            using (Stream bodyStream = httpResponse.GetResponseStream())
            using (StreamReader bodyReader = new StreamReader(bodyStream))
                return bodyReader.ReadToEnd();
        }

        /// <summary>
        /// The stream is disposed as soon as the callback returns, so the callback must read
        /// everything it needs before returning; a null callback discards the body.
        /// </summary>
        private void HandleHttpResponseStream(HttpWebResponse httpResponse, ReceiveStreamCallback receiveCallback, RestJsonApiArgs args)
        {
            // Contenu HTTP
            HandleHttpErrors(httpResponse); // Gestion énormes erreurs
                                            // Response ouverte par le caller
            using (Stream bodyStream = httpResponse.GetResponseStream())
            {
                if (receiveCallback != null)
                    receiveCallback(new ReceiveStreamCallbackArgs(httpResponse, bodyStream));
            }
        }

        /// <summary>
        /// Deserializes straight from the network stream; an empty body yields the type's default,
        /// e.g. null for a class.
        /// </summary>
        private ResponseType HandleHttpResponse<ResponseType>(HttpWebResponse httpResponse, RestJsonApiArgs args)
        {
            // Contenu HTTP
            HandleHttpErrors(httpResponse); // Gestion énormes erreurs
            using (Stream bodyStream = httpResponse.GetResponseStream())
            using (StreamReader bodyReader = new StreamReader(bodyStream))
            using (JsonTextReader reader = new JsonTextReader(bodyReader))                
                return _Serializer.Deserialize<ResponseType>(reader);
        }

        /// <summary>
        /// Same exchange and rules as Authenticate, awaited; with the shared semaphore, a sync and
        /// an async login never overlap.
        /// </summary>
        private async Task AuthenticateAsync(CancellationToken ct = default(CancellationToken))
        {
            await _AuthMutex.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var info = _AuthRequestInfo;
                if (info == null)
                    return;  // syncrhonized (AuthMutex)

                // Same proof URL as Authenticate: the SharedKeyProof path at the server root with
                // ?&guid= and the escaped uid.
                HttpWebRequest request = WebRequest.CreateHttp(GetAuthenticateCallback != null ? GetAuthenticateCallback(info) : GetCompleteURL("/api/Core/App/SharedKeyProof", new QueryArg[] { new QueryArg() { Name = "guid", Value = info.Guid } }));

                // Configurer la request
                request.Timeout = _DefaultTimeout;
                request.ReadWriteTimeout = _DefaultTimeout;
                request.UserAgent = _UserAgent;
                request.Accept = "application/json";
                request.KeepAlive = false;
                request.AllowAutoRedirect = false;
                //
                // No validation before https connexion so that we can read the other certificate
                // 
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
                // Fin HTTPS Chain Validation
                var current = _AuthInfo;
                // As in Authenticate, a token or uid/secret header stays off the proof request;
                // only a placeholder header such as the pin's is sent.
                if (current != null && current.Header != _HttpHeaderApiKey && current.Header != "X-API-Token")
                    request.Headers.Add(current.Header, current.Value);

                request.Method = "GET";
                // Acquisition du flux d'entrée
                string appChallenge = null;
                // As in the sync path, a WebException is not caught here and the login stays
                // pending for a retry.
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    appChallenge = this.HandleHttpResponseString(response, null);
                }

                // Same empty or null rule as the sync variant.
                if (appChallenge == null || appChallenge == "" || appChallenge == "null")
                    throw new Exception("L'identifiant n'a pas été reconnu par le service");

                if (_AuthRequestInfo != null)
                {
                    // Null means the callback did not run for this request's handshake.
                    if (info.CertificateThumbprint == null)
                        throw new Exception("Impossible de lire le certificat distant !");

                    // If we connected in SharedKey mode, we verify the validity of the remote certificate and keep it in memory
                    using (HMACSHA256 hmac = new HMACSHA256(info.SharedKey))
                    {
                        // Same HMAC comparison as Authenticate, over the uppercase thumbprint
                        // captured during this request.
                        if (appChallenge != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(info.CertificateThumbprint))))
                            throw new Exception("Le certificat présenté par le service n'est pas homologué !");
                    }

                    // Replace the token in memory
                    _AuthInfo = new AuthInfo("X-API-Key", info.Guid + "/" + info.Secret, info.CertificateThumbprint);
                }

                // Reached only after every check passed; a throw above keeps the login pending.
                _AuthRequestInfo = null;
            }
            finally
            {
                // Released in all outcomes, including cancellation after the wait succeeded.
                _AuthMutex.Release();
            }
        }

        /// <summary>
        /// The returned task is awaited before the wrapper is disposed, so the request stream stays
        /// open for the whole asynchronous write.
        /// </summary>
        protected async Task SendRequestStreamAsync(HttpWebRequest request, SendStreamAsyncCallback callback)
        {
            if (callback != null)
            {
                using (var args = new SendStreamCallbackArgs(request))
                    await callback(args).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same branch order and content types as SendRequestBody.
        /// </summary>
        protected async Task SendRequestBodyAsync(HttpWebRequest request, Object obj)
        {
            if (obj == null)
            {
                request.ContentType = "application/json";
            }
            else if (obj is string)
            {
                request.ContentType = "text/plain; charset=utf-8";
                using (Stream outStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    var bodyBytes = Encoding.UTF8.GetBytes(obj as string);
                    await outStream.WriteAsync(bodyBytes, 0, bodyBytes.Length).ConfigureAwait(false);
                }
            }
            else if (!obj.GetType().IsPrimitive)
            {
                request.ContentType = "application/json; charset=utf-8";
                using (Stream outStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                using (var sw = new StreamWriter(outStream))
                {
                    // The object is serialized into memory first, so Json.NET's synchronous writes
                    // never block on the network and only WriteAsync touches the request stream;
                    // StreamWriter's default encoding is UTF-8 without a byte-order mark.
                    StringBuilder body = new StringBuilder();
                    using (StringWriter sw2 = new StringWriter(body))
                        _Serializer.Serialize(sw2, obj);
                    await sw.WriteAsync(body.ToString()).ConfigureAwait(false);
                }
            }
            else
            {
                // primtives, à la main notemment pour conserver les chiffres à virgule (json.net sérialise avec séparateur capricieux, pas top)
                using (Stream outStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    // Same invariant text as the sync path, with no ContentType set.
                    var bodyBytes = Encoding.UTF8.GetBytes(Convert.ToString(obj, CultureInfo.InvariantCulture));
                    await outStream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                }
            }
        }

        /// <summary>
        /// Same rules as HandleHttpErrors, with the error body read asynchronously.
        /// </summary>
        private async Task HandleHttpErrorsAsync(HttpWebResponse httpResponse)
        {
            if (httpResponse == null)
                return;
            //Vérification du résultat - si ça n'a pas marché, on jette des exceptions pour s'interrompre là
            if (httpResponse.StatusCode != HttpStatusCode.OK) // .Created, .NoContent
            {
                string msg = string.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);
                string rbody;
                using (Stream bodyStream = httpResponse.GetResponseStream())
                using (StreamReader bodyReader = new StreamReader(bodyStream))
                    rbody = await bodyReader.ReadToEndAsync().ConfigureAwait(false);

                // Same "{" test: RestApiError message if it parses, raw text otherwise.
                if (rbody.StartsWith("{"))
                {
                    var details = _Serializer.Deserialize<RestApiError>(new JsonTextReader(new StringReader(rbody)));
                    throw new ApiException(httpResponse.StatusCode, msg + " : " + details.Message, details);
                }
                else
                    throw new ApiException(httpResponse.StatusCode, msg + " : " + rbody, null);
            }
        }

        /// <summary>
        /// The status is checked before reading, so only 200 bodies come back as text.
        /// </summary>
        private async Task<string> HandleHttpResponseStringAsync(HttpWebResponse httpResponse, RestJsonApiArgs args)
        {
            await HandleHttpErrorsAsync(httpResponse).ConfigureAwait(false); // Gestion énormes erreurs

            using (Stream bodyStream = httpResponse.GetResponseStream())
            using (StreamReader bodyReader = new StreamReader(bodyStream))
                return await bodyReader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The stream is disposed once the callback's task completes, so all reading must happen
        /// before that task ends.
        /// </summary>
        private async Task HandleHttpResponseStreamAsync(HttpWebResponse httpResponse, ReceiveStreamAsyncCallback receiveCallback, RestJsonApiArgs args)
        {
            await HandleHttpErrorsAsync(httpResponse).ConfigureAwait(false); // Gestion énormes erreurs
            // Response ouverte par le caller
            using (Stream bodyStream = httpResponse.GetResponseStream())
            {
                if (receiveCallback != null)
                    await receiveCallback(new ReceiveStreamCallbackArgs(httpResponse, bodyStream)).ConfigureAwait(false);
            }
        }

        private async Task<ResponseType> HandleHttpResponseAsync<ResponseType>(HttpWebResponse httpResponse, RestJsonApiArgs args)
        {
            // Contenu HTTP
            await HandleHttpErrorsAsync(httpResponse).ConfigureAwait(false); // Gestion énormes erreurs
            using (Stream bodyStream = httpResponse.GetResponseStream())
            using (StreamReader bodyReader = new StreamReader(bodyStream))
            using (JsonTextReader reader = new JsonTextReader(new StringReader(await bodyReader.ReadToEndAsync().ConfigureAwait(false))))
                return _Serializer.Deserialize<ResponseType>(reader);
        }
        #endregion
        /// <summary>
        /// Sets the thumbprint that non-proof requests must present. Only case is normalized, so
        /// the fingerprint must be plain hex without colons or spaces, e.g. "ab12…" becomes
        /// "AB12…"; null clears the pin.
        /// </summary>
        public void SetPinnedCertificate(string fingerprint)
        {
            if (fingerprint != null)
                fingerprint = fingerprint.ToUpper();
            // With no auth yet, a placeholder AuthInfo carries the pin, and its X-Comments:
            // binding header is sent on every request and on the proof request. A later successful
            // shared-key login, SetSessionToken or SetCredentials without a key replaces it, pin
            // included.
            if (_AuthInfo == null)
                _AuthInfo = new AuthInfo("X-Comments", "binding", fingerprint);
            else
                _AuthInfo.AuthorizedCertThumbprint = fingerprint;
        }

        #region Api Replication

        /// <summary>
        /// Streams attachment data through dataSender. The sequence is shared by all API methods:
        /// build the URL, authenticate if a login is pending, configure the request, add the auth
        /// header, write the body, then check the response.
        /// </summary>
        public void ReplicationPostAttachment(SendStreamCallback dataSender, long attachmentId, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // A long is primitive, so 42 becomes "attachmentId=42".
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "attachmentId", Value = attachmentId } };
            string url = GetCompleteURL("Api/Replication/Attachment", queryArgs);
            // Checked outside the semaphore as a cheap test; Authenticate checks again under it.
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            // Keep-alive lets later calls reuse the TLS connection; the certificate callback then
            // runs only on new handshakes.
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            // ContinueTimeout 0 means no wait for a 100 Continue reply before sending the body.
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            // Always taken here, so the pinned thumbprint from _AuthInfo decides whether the TLS
            // connection is accepted.
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            // Each set value overrides the default for this call only, e.g. Timeout 30000 sets
            // both timeouts to 30 seconds.
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            // Read once into a local, after any authentication above, so the header reflects the
            // login just completed.
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            // This setting lives on the ServicePoint shared by requests to the same host and port,
            // so it also applies to them; no Expect: 100-continue header is sent.
            request.ServicePoint.Expect100Continue = false;

            // Called after all headers are set, since they are locked once the request stream
            // opens; the stream is closed again before GetResponse.
            SendRequestStream(request, dataSender);
            try
            {
                // HttpWebRequest throws WebException for error statuses, which lands in the catch
                // below.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // Filled only when the caller passed an XferInfo, before the status check.
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // Only the status matters here; a 200 body is not read.
                    HandleHttpErrors(response);
                }
            }
            catch (WebException ex)
            {
                // Converts an HTTP error carried by the exception into ApiException; with no
                // response, e.g. a rejected certificate, it returns.
                HandleHttpErrors(ex.Response as HttpWebResponse);
                // Rethrows the original WebException when the step above did not throw.
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationPostAttachment; dataSender's task is awaited before the
        /// response is requested.
        /// </summary>
        public async Task ReplicationPostAttachmentAsync(SendStreamAsyncCallback dataSender, long attachmentId, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "attachmentId", Value = attachmentId } };
            string url = GetCompleteURL("Api/Replication/Attachment", queryArgs);
            // A pending login runs AuthenticateAsync first, so the header below carries the new
            // credentials.
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            // Same ServicePoint-wide setting as the sync path.
            request.ServicePoint.Expect100Continue = false;

            // The stream wrapper is disposed only after dataSender's task completes.
            await SendRequestStreamAsync(request, dataSender).ConfigureAwait(false);
            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // A 200 ends the call; any other received status throws ApiException.
                    await HandleHttpErrorsAsync(response).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                // Same conversion as the sync path; when it returns, the WebException is rethrown.
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Posts options as a JSON body and returns the parsed BddSyncResponse; a null options
        /// sends no body.
        /// </summary>
        public BddSyncResponse ReplicationPostBddSync(BddSyncOptions options, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/BddSync", null);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // A non-primitive object, so it goes out as application/json in UTF-8 without a
            // byte-order mark.
            SendRequestBody(request, options);
            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // The status is checked first, then the body is deserialized from the network
                    // stream.
                    return this.HandleHttpResponse<BddSyncResponse>(response, apiArgs);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationPostBddSync; the body is serialized in memory before it is
        /// written.
        /// </summary>
        public async Task<BddSyncResponse> ReplicationPostBddSyncAsync(BddSyncOptions options, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/BddSync", null);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // Headers are already set, so opening the request stream here is allowed.
            await SendRequestBodyAsync(request, options).ConfigureAwait(false);
            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // Reads the full body, then deserializes it into BddSyncResponse.
                    return await this.HandleHttpResponseAsync<BddSyncResponse>(response, apiArgs).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Fetches a single RepJob by number with a GET and no body, so no Expect100Continue
        /// setting is made.
        /// </summary>
        public RepJob ReplicationGetOperation(long noOperation, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // Sent as its invariant number, e.g. 5 gives "noOperation=5".
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "noOperation", Value = noOperation } };
            string url = GetCompleteURL("Api/Replication/Operation", queryArgs);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // An empty 200 body yields null.
                    return this.HandleHttpResponse<RepJob>(response, apiArgs);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationGetOperation.
        /// </summary>
        public async Task<RepJob> ReplicationGetOperationAsync(long noOperation, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "noOperation", Value = noOperation } };
            string url = GetCompleteURL("Api/Replication/Operation", queryArgs);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // The whole body is buffered before RepJob is deserialized.
                    return await this.HandleHttpResponseAsync<RepJob>(response, apiArgs).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Posts repJob as JSON; a 200 reply's body is not read.
        /// </summary>
        public void ReplicationPostOperation(RepJob repJob, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/Operation", null);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // Headers are already in place, so the request stream can be opened here.
            SendRequestBody(request, repJob);
            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // Any received status other than 200 throws ApiException.
                    HandleHttpErrors(response);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationPostOperation.
        /// </summary>
        public async Task ReplicationPostOperationAsync(RepJob repJob, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/Operation", null);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // Serialized in memory, then written with WriteAsync.
            await SendRequestBodyAsync(request, repJob).ConfigureAwait(false);
            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    await HandleHttpErrorsAsync(response).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Streams operations for noOperation and priority to callback, which reads the raw body
        /// and must finish before returning.
        /// </summary>
        public void ReplicationGetOperationsStream(ReceiveStreamCallback callback, long noOperation, RepPriorities priority, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The priority enum is not primitive, so it goes through the serializer and is sent as
            // its number.
            var queryArgs = new QueryArg[]
            {
                new QueryArg() { Name = "noOperation", Value = noOperation },
                new QueryArg() { Name = "priority", Value = priority },
            };
            string url = GetCompleteURL("Api/Replication/OperationsStream", queryArgs);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // The response and body stream are disposed right after the callback returns.
                    HandleHttpResponseStream(response, callback, apiArgs);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationGetOperationsStream; the body stream stays open until the
        /// callback's task completes.
        /// </summary>
        public async Task ReplicationGetOperationsStreamAsync(ReceiveStreamAsyncCallback callback, long noOperation, RepPriorities priority, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryArgs = new QueryArg[]
            {
                new QueryArg() { Name = "noOperation", Value = noOperation },
                new QueryArg() { Name = "priority", Value = priority },
            };
            string url = GetCompleteURL("Api/Replication/OperationsStream", queryArgs);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // Errors are checked before the callback sees any data.
                    await HandleHttpResponseStreamAsync(response, callback, apiArgs).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Uploads operations written by dataStreamSender as application/octet-stream, chunked
        /// unless the callback sets ContentLength first.
        /// </summary>
        public void ReplicationPostOperationsStream(SendStreamCallback dataStreamSender, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/OperationsStream", null);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // The request stream is closed before GetResponse, which completes the upload.
            SendRequestStream(request, dataStreamSender);
            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    HandleHttpErrors(response);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationPostOperationsStream.
        /// </summary>
        public async Task ReplicationPostOperationsStreamAsync(SendStreamAsyncCallback dataStreamSender, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            string url = GetCompleteURL("Api/Replication/OperationsStream", null);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);
            request.ServicePoint.Expect100Continue = false;

            // The stream wrapper is disposed only after the callback's task completes.
            await SendRequestStreamAsync(request, dataStreamSender).ConfigureAwait(false);
            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    await HandleHttpErrorsAsync(response).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// A GET whose only outcome is success on 200, or ApiException or WebException otherwise;
        /// the body is ignored.
        /// </summary>
        public void ReplicationGetTest(RepPriorities priority, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // A single enum argument, sent as its number after "?&priority=".
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "priority", Value = priority } };
            string url = GetCompleteURL("Api/Replication/Test", queryArgs);
            if (_AuthRequestInfo != null)
                Authenticate(ct);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    HandleHttpErrors(response);
                }
            }
            catch (WebException ex)
            {
                HandleHttpErrors(ex.Response as HttpWebResponse);
                throw;
            }
        }

        /// <summary>
        /// Async twin of ReplicationGetTest.
        /// </summary>
        public async Task ReplicationGetTestAsync(RepPriorities priority, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryArgs = new QueryArg[] { new QueryArg() { Name = "priority", Value = priority } };
            string url = GetCompleteURL("Api/Replication/Test", queryArgs);
            if (_AuthRequestInfo != null)
                await AuthenticateAsync(ct).ConfigureAwait(false);

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
            }
            var auth = _AuthInfo;
            if (auth != null && auth.Value != null)
                request.Headers.Add(auth.Header, auth.Value);

            try
            {
                using (HttpWebResponse response = await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                        FillTransferInfo(apiArgs.XferInfo, response);
                    // Only the status code is checked.
                    await HandleHttpErrorsAsync(response).ConfigureAwait(false);
                }
            }
            catch (WebException ex)
            {
                await HandleHttpErrorsAsync(ex.Response as HttpWebResponse).ConfigureAwait(false);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Handed to send callbacks, which open the body stream through it; the content type is set
        /// to application/octet-stream and can be changed until the stream is opened.
        /// </summary>
        public class SendStreamCallbackArgs : IDisposable
        {
            private HttpWebRequest _Request;
            private Stream _RequestStream;

            public HttpWebRequest Request { get { return _Request; } }

            /// <summary>
            /// Get a stream allowing to write to the
            /// </summary>
            /// <returns></returns>
            public Stream GetRequestStream()
            {
                // Opened once and cached, so repeated calls return the same stream and Dispose can
                // close it.
                if (_RequestStream == null)
                {
                    // ContentLength defaults to -1, so the body is sent chunked unless the
                    // callback sets a length beforehand; with a length set, exactly that many
                    // bytes must then be written.
                    if (_Request.ContentLength < 0)
                        _Request.SendChunked = true;
                    _RequestStream = _Request.GetRequestStream();
                }
                return _RequestStream;
            }

            /// <summary>
            /// Shares the cache with GetRequestStream, so mixing both calls still yields one
            /// stream.
            /// </summary>
            public async Task<Stream> GetRequestStreamAsync()
            {
                if (_RequestStream == null)
                {
                    if (_Request.ContentLength < 0)
                        _Request.SendChunked = true;
                    _RequestStream = await _Request.GetRequestStreamAsync().ConfigureAwait(false);
                }
                return _RequestStream;
            }

            /// <summary>
            /// Sets the content type here because headers cannot change once the request stream is
            /// opened.
            /// </summary>
            public SendStreamCallbackArgs(HttpWebRequest request)
            {
                this._Request = request;
                _Request.ContentType = "application/octet-stream";
            }

            /// <summary>
            /// Closing the request stream completes the body, so this must happen before
            /// GetResponse; resetting the field makes a second Dispose harmless.
            /// </summary>
            public void Dispose()
            {
                if (_RequestStream != null)
                {
                    _RequestStream.Dispose();
                    _RequestStream = null;
                }
            }
        }

        /// <summary>
        /// Gives receive callbacks the response and its body stream; both are disposed by the
        /// caller once the callback ends.
        /// </summary>
        public class ReceiveStreamCallbackArgs
        {
            private HttpWebResponse _Response;
            private Stream _ResponseStream;

            public HttpWebResponse Response { get { return _Response; } }
            public Stream ResponseStream { get { return _ResponseStream; } }

            public ReceiveStreamCallbackArgs(HttpWebResponse response, Stream responseStream)
            {
                this._Response = response;
                this._ResponseStream = responseStream;
            }
        }

        /// <summary>
        /// Async send callback; the request stream stays open until the returned task completes.
        /// </summary>
        public delegate Task SendStreamAsyncCallback(SendStreamCallbackArgs args);

        /// <summary>
        /// Sync send callback; the request stream is closed once it returns.
        /// </summary>
        public delegate void SendStreamCallback(SendStreamCallbackArgs args);

        /// <summary>
        /// Async receive callback; the body stream is disposed once the returned task completes.
        /// </summary>
        public delegate Task ReceiveStreamAsyncCallback(ReceiveStreamCallbackArgs args);

        /// <summary>
        /// Sync receive callback; the body stream is disposed once it returns.
        /// </summary>
        public delegate void ReceiveStreamCallback(ReceiveStreamCallbackArgs args);

    }
}
