/*
 * Holds the connection state and helpers behind the API calls: the base URL and JSON serializer
 * set by Init, the timeout, and the current credential. That credential is either a ready header
 * (AuthInfo) or a pending shared-key negotiation (AuthRequestInfo), and SetCredentials chooses
 * between the two. Authenticate runs before the next call, fetches a server signature and checks
 * it as an HMAC, under the shared key, of the certificate thumbprint captured by
 * CustomCertificateValidation. It then installs an X-API-Key header pinned to that thumbprint.
 * GetCompleteURL, SendRequestBody and the HandleHttpResponse helpers build addresses, write
 * bodies, and turn replies into objects or ApiException.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using logger;
using RepDaemon.TelviniaLink.Models;

namespace RepDaemon.TelviniaLink
{
    public partial class TelviniaLink : IDisposable
    {
        private bool _Inited;
        private Uri _BaseUrl;
        public string LicenceID; // Obsolète, juste utilisé pour log
        private string _UserAgent = "Vega API-Rester v1";

        /// <summary>
        /// The value is in milliseconds, and SetTimeout(null) restores it.
        /// </summary>
        private int _DefaultTimeout = 600000; // 10 minutes

        private JsonSerializer _Serializer;

        /// <summary>
        /// Holds one header name and value that is added to every API request. Outside the
        /// negotiation paths, AuthorizedCertThumbprint, in upper-case hex, is the only certificate
        /// that CustomCertificateValidation accepts.
        /// </summary>
        private class AuthInfo
        {
            public String Header;
            public String Value;
            public String AuthorizedCertThumbprint;

            public AuthInfo(String header, String value, String authorizedCertThumbprint = null)
            {
                this.Header = header;
                this.Value = value;
                this.AuthorizedCertThumbprint = authorizedCertThumbprint;
            }
        }
        /// <summary>
        /// Guid and Secret become the key once the server proves it knows SharedKey.
        /// CertificateThumbprint is filled in by CustomCertificateValidation during the negotiation
        /// request.
        /// </summary>
        private class AuthRequestInfo
        {
            public byte[] SharedKey;
            public String Guid;
            public String Secret;
            public String CertificateThumbprint;
        }

        /// <summary>
        /// Chooses the prefix that OnFormatApiKey puts on plain API keys: ep-legacy while true, ep
        /// otherwise.
        /// </summary>
        public bool LegacyMode = true;

        protected class QueryArg
        {
            public string Name;
            public object Value;

            /// <summary>
            /// Turns a query value into text. Null becomes empty, strings pass through, and
            /// DateTime uses an invariant pattern with milliseconds and offset. Other non-primitive
            /// values, such as decimal, Guid or enums, go through the JSON serializer, so a Guid
            /// comes out wrapped in quotes. Primitives use the invariant culture, so true gives
            /// True.
            /// </summary>
            public string GetValueString(JsonSerializer serializer)
            {
                if (Value == null) return "";
                if (Value is string) return Value as string;
                if (Value is DateTime) return ((DateTime)Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", DateTimeFormatInfo.InvariantInfo);
                if (!(Value.GetType().IsPrimitive))
                {
                    StringBuilder buffer = new StringBuilder();
                    serializer.Serialize(new StringWriter(buffer), Value);
                    return buffer.ToString();
                }

                return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        private string _HttpHeaderApiKey = "X-API-Key";
        private AuthInfo _AuthInfo;
        private AuthRequestInfo _AuthRequestInfo;
        /// <summary>
        /// This one-slot semaphore lets only one negotiation run at a time.
        /// </summary>
        private SemaphoreSlim _AuthMutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// When true, API calls attach CustomCertificateValidation instead of using the default
        /// certificate check. Setup sets it to false.
        /// </summary>
        private bool _CustomCertValidation = true;
        private delegate string AuthenticateURLGetter(AuthRequestInfo info);
        /// <summary>
        /// This delegate builds the negotiation URL from the pending request. When it is null,
        /// Authenticate falls back to the SharedKeyProof endpoint, with the guid as a query
        /// argument.
        /// </summary>
        private AuthenticateURLGetter GetAuthenticateCallback;

        // Setup de certains paramètres par défaut, comme l'url de base
        private void Setup()
        {
            // Pas d'auth de serveur : on laisse pas passer du "n'importe quoi"
            this._CustomCertValidation = false;
            // Nom légal du HTTP header
            this._HttpHeaderApiKey = "X-API-Auth";

            // Url par défaut : auth serveur
            this.GetAuthenticateCallback = delegate(AuthRequestInfo info)
            {
                // Gives auth/server/ep/{escaped guid} under the base URL; for example, guid "a b"
                // gives auth/server/ep/a%20b. The delegate runs only when called, so _BaseUrl does
                // not need to be set yet when Setup runs.
                return GetCompleteURL("auth/server/{role}/{uid}".Replace("{role}", "ep").Replace("{uid}", Uri.EscapeDataString(info.Guid)));
            };
        }

        // Schéma d'apikey utiliser
        private void OnFormatApiKey(string uid, string secret, ref string token)
        {
            if (!this.LegacyMode)
            {
                // uid is lower-cased but secret is kept as is; uid ABC and secret xyz give
                // ep;abc;xyz.
                token = String.Format("ep;{0};{1}", uid.ToLower(), secret);
            }
            else
            {
                // With the same inputs, uid ABC and secret xyz give ep-legacy;abc;xyz.
                token = String.Format("ep-legacy;{0};{1}", uid.ToLower(), secret);
            }
        }

        // Constructeur : initialisation facultative
        public TelviniaLink()
        {
            // Valeurs par défaut
            Setup();
        }

        /// <summary>
        /// Setup runs through this() before Init, so the defaults are in place when Init sets the
        /// base URL.
        /// </summary>
        public TelviniaLink(Uri host)
             : this()
        {
            // Set
            Init(host);
        }

        /// <summary>
        /// new Uri throws UriFormatException for a string that is not an absolute URI.
        /// </summary>
        public TelviniaLink(string host)
            : this(new Uri(host))
        {
        }

        // Pour pouvoir faire 'using (...)'
        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            // Close only clears the init flag.
            if (this._Inited == false) return;
            this._Inited = false;
        }

        // Initialiser la lib (obligatoire)
        public void Init(Uri host)
        {
            // Calling Init again replaces the base URL and the serializer, but leaves the
            // credentials and any pending negotiation as they are.
            Close();

            // Paramétrer
            this._BaseUrl = host;

            // Paramétrer te serialiser Json
            this._Serializer = new JsonSerializer();
            // ISO date output and the inclusion of default-valued members apply to every request
            // body and non-primitive query value serialized afterwards.
            this._Serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            this._Serializer.DefaultValueHandling = DefaultValueHandling.Include;

            // OK
            this._Inited = true;
        }

        public void SetTimeout(TimeSpan? ts)
        {
            if (ts.HasValue)
            {
                // Convert.ToInt32 rounds the milliseconds and throws OverflowException above
                // int.MaxValue; for example, 30 seconds gives 30000.
                this._DefaultTimeout = Convert.ToInt32(ts.Value.TotalMilliseconds);
            }
            else
            {
                this._DefaultTimeout = 600000; // 10 minutes
            }
        }

        // Paramétrer l'authentification pour qu'elle utilise un jeton de session specifique (évite la négo de session mais doit être à jour à chaque appel)
        public void SetSessionToken(string token)
        {
            // Clearing the pending negotiation stops Authenticate from overwriting the token
            // later. A thumbprint pinned on the previous AuthInfo is lost with it.
            this._AuthRequestInfo = null;
            this._AuthInfo = new AuthInfo("X-API-Token", token);
        }

        // Paramétrer les credentials API
        // Utilisation d'uid et secret opaques
        public void SetCredentials(string uid, string secret, string sharedKey = null)
        {
            // Note: on refuse de faire la nego serveur si on est pas en https
            if (this._BaseUrl != null && this._BaseUrl.Scheme == "http")
            {
                // The check reads the base URL, so Init must come first for it to apply; when
                // there is no base URL, the shared key is kept.
                sharedKey = null;
            }

            // Uid + shared key : on passera par la phase de négociation TOTP
            if (sharedKey != null)
            {
                // Convert.FromBase64String throws FormatException for text that is not Base64. No
                // request is made here; the negotiation waits for the next API call.
                this._AuthRequestInfo = new AuthRequestInfo
                {
                    Guid = uid,
                    Secret = secret,
                    SharedKey = Convert.FromBase64String(sharedKey)
                };

                // Attendre la phase de nego
                return;
            }

            // Clé d'API classique
            this._AuthRequestInfo = null;
            string token = uid + "/" + secret;
            // OnFormatApiKey assigns token in both modes, so the header carries the ep or
            // ep-legacy form, under X-API-Auth as Setup sets it.
            this.OnFormatApiKey(uid, secret, ref token);
            this._AuthInfo = new AuthInfo(this._HttpHeaderApiKey, token);
        }

        private bool CustomCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Validation buyante
            HttpWebRequest request = sender as HttpWebRequest;
            // Only requests to the base URL's host and port can pass. Anything else, or a sender
            // that is not an HttpWebRequest, is refused.
            if (request != null && request.RequestUri.Host == this._BaseUrl.Host && request.RequestUri.Port == this._BaseUrl.Port)
            {
                // Cas spécial : nego TOTP => accepter le cert serveur tel quel
                if (request.RequestUri.AbsolutePath == "/api/Core/App/SharedKeyProof" || (this._AuthRequestInfo != null && this.GetAuthenticateCallback != null && request.RequestUri.AbsolutePath == new Uri(this.GetAuthenticateCallback(this._AuthRequestInfo)).AbsolutePath))
                {
                    // Enregistrer fingerprint cert serveur pour validation ultérieure
                    var authRequestInfo = this._AuthRequestInfo;
                    if (authRequestInfo != null)
                    {
                        // Stores the upper-case hex hash string, the form that Authenticate feeds
                        // to the HMAC and that later comparisons use. The certificate is accepted
                        // here without further checks so the negotiation can go ahead.
                        authRequestInfo.CertificateThumbprint = certificate.GetCertHashString().ToUpper();
                    }
                    return true;
                }

                // Cas général : tester fingerprint cert serveur avec celui attendu
                var authInfo = this._AuthInfo;
                // Outside negotiation, a certificate passes only if its thumbprint equals the
                // pinned one; with no pin, the comparison against null fails.
                if (authInfo != null && authInfo.AuthorizedCertThumbprint == certificate.GetCertHashString().ToUpper())
                {
                    return true;
                }
            }

            return false;
        }

        // Paramétrer le fingerprint du certificate serveur, pour valider le ssl
        public void SetPinnedCertificate(string fingerprint)
        {
            if (fingerprint != null)
            {
                // The fingerprint is upper-cased to match the GetCertHashString().ToUpper() form
                // used in CustomCertificateValidation.
                fingerprint = fingerprint.ToUpper();
            }
            var authInfo = this._AuthInfo;
            if (authInfo == null)
            {
                // With no credential yet, a placeholder header "X-Comments: binding" is created
                // only to carry the pin, and it is sent on API calls. A later SetCredentials or
                // SetSessionToken replaces this AuthInfo and drops the pin, so the pin should be
                // set after the credentials.
                this._AuthInfo = new AuthInfo("X-Comments", "binding", fingerprint);
            }
            else
            {
                authInfo.AuthorizedCertThumbprint = fingerprint;
            }
        }

        /// <summary>
        /// Négocier la clé API, basée sur la shared key
        /// </summary>
        private void Authenticate(CancellationToken ct = default(CancellationToken))
        {
            // Wait(ct) throws OperationCanceledException if ct is cancelled before the lock is
            // taken.
            this._AuthMutex.Wait(ct);
            try
            {
                var authRequestInfo = this._AuthRequestInfo;
                // A thread that waited while another one finished the negotiation finds null here
                // and returns without a second round trip.
                if (authRequestInfo == null) return;

                // Obtenir l'HMAC signé par le serveur
                string authUrl = this.GetAuthenticateCallback != null
                    ? this.GetAuthenticateCallback(authRequestInfo)
                    : GetCompleteURL("/api/Core/App/SharedKeyProof", new QueryArg { Name = "guid", Value = authRequestInfo.Guid });
                HttpWebRequest request = WebRequest.CreateHttp(authUrl);
                request.Timeout = this._DefaultTimeout;
                request.ReadWriteTimeout = this._DefaultTimeout;
                request.UserAgent = this._UserAgent;
                request.Accept = "application/json";
                // Opening a fresh connection makes the TLS handshake, and with it the thumbprint
                // capture, happen for this request instead of reusing a pooled connection.
                request.KeepAlive = false;
                request.AllowAutoRedirect = false;
                // The callback is set unconditionally, unlike in the API calls, because the
                // thumbprint is captured only inside it.
                request.ServerCertificateValidationCallback = CustomCertificateValidation;

                var authInfo = this._AuthInfo;
                // Only a header that is not a key, such as the X-Comments pin placeholder, is
                // forwarded. API key and token headers stay off the negotiation request.
                if (authInfo != null && authInfo.Header != this._HttpHeaderApiKey && authInfo.Header != "X-API-Key" && authInfo.Header != "X-API-Token")
                {
                    request.Headers.Add(authInfo.Header, authInfo.Value);
                }

                // Réponse
                request.Method = "GET";
                string signature;
                // Errors from GetResponse are not caught here, which leaves _AuthRequestInfo set
                // so the next API call retries the negotiation.
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    signature = HandleHttpResponseString(httpResponse);
                }
                // An empty body, or the JSON literal null, means the server did not recognise the
                // guid.
                if (signature == null || signature == "" || signature == "null")
                {
                    throw new Exception("L'identifiant n'a pas été reconnu par le service");
                }

                // Verifier que la signature serveur correspond tjs au sharedKey !
                // Paranoid check, because B=F(A) !=> A=F|(B)
                if (this._AuthRequestInfo != null)
                {
                    // The thumbprint stays null when the validation callback did not run for this
                    // request.
                    if (authRequestInfo.CertificateThumbprint == null)
                    {
                        throw new Exception("Impossible de lire le certificat distant !");
                    }

                    using (var hmac = new HMACSHA256(authRequestInfo.SharedKey))
                    {
                        // The server must return Base64(HMAC-SHA256(SharedKey, UTF-8 bytes of the
                        // upper-case thumbprint)). A match ties the shared key to the certificate
                        // that was just presented.
                        if (signature != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(authRequestInfo.CertificateThumbprint))))
                        {
                            throw new Exception("Le certificat présenté par le service n'est pas homologué !");
                        }
                    }

                    // The new key is pinned to the negotiated thumbprint, so when
                    // CustomCertificateValidation is attached, later calls accept only that
                    // certificate.
                    this._AuthInfo = new AuthInfo("X-API-Key", authRequestInfo.Guid + "/" + authRequestInfo.Secret, authRequestInfo.CertificateThumbprint);
                }

                // Fin de l'envoi de la nego (1 seule à la fois !)
                this._AuthRequestInfo = null;
            }
            finally
            {
                this._AuthMutex.Release();
            }
        }

        private string GetCompleteURL(string endpoint, params QueryArg[] args)
        {
            var url = new StringBuilder();
            if (!endpoint.StartsWith("/"))
            {
                // Chemin relatif
                url.Append(this._BaseUrl);
                if (!this._BaseUrl.AbsolutePath.EndsWith("/")) url.Append("/");
                url.Append(endpoint);
            }
            else
            {
                // Chemin absolu
                url.Append(new Uri(this._BaseUrl, endpoint).ToString());
            }

            // Utiliser les paramètres
            if (args != null && args.Length > 0)
            {
                if (!endpoint.Contains("?")) url.Append("?");
                foreach (var arg in args)
                {
                    // Arguments whose Value is null are left out, and names and values are escaped
                    // with EscapeDataString.
                    if (arg.Value != null)
                    {
                        url.Append("&");
                        url.Append(Uri.EscapeDataString(arg.Name));
                        url.Append("=");
                        url.Append(Uri.EscapeDataString(arg.GetValueString(this._Serializer)));
                    }
                }
            }

            return url.ToString();
        }

        // Chargement requête
        protected void SendRequestBody(HttpWebRequest request, object obj)
        {
            // With no object, only the content type is set and nothing is written to the request
            // stream.
            if (obj == null)
            {
                request.ContentType = "application/json";
            }
            else if (obj is string)
            {
                request.ContentType = "text/plain; charset=utf-8";
                using (System.IO.Stream st = request.GetRequestStream())
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(obj as string);
                    st.Write(data, 0, data.Length);
                }
            }
            else if (!(obj.GetType().IsPrimitive))
            {
                request.ContentType = "application/json; charset=utf-8";
                using (System.IO.Stream st = request.GetRequestStream())
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(st, new System.Text.UTF8Encoding(false)))
                    {
                        this._Serializer.Serialize(sw, obj);
                    }
                }
            }
            else
            {
                // Primitives such as int or double are written as invariant text, so 3.5 is sent
                // as 3.5, and no content type is set for them.
                using (System.IO.Stream st = request.GetRequestStream())
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture));
                    st.Write(data, 0, data.Length);
                }
            }
        }

        // Gestion des erreurs Http
        private void HandleHttpErrors(HttpWebResponse httpResponse)
        {
            // No reponse ?
            if (httpResponse == null) return;

            // Gérer les erreurs
            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                // Any status other than 200 counts as an error, so 201 or 204 also throw. The
                // message carries the numeric code, for example 404.
                string message = string.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);

                // Lecture 'naive' du texte
                string strResult;
                using (var stReceive = httpResponse.GetResponseStream())
                {
                    using (var srReceive = new StreamReader(stReceive))
                    {
                        strResult = srReceive.ReadToEnd();
                    }
                }

                // Tentative de déterminer si le résultat est un Json
                if (strResult.StartsWith("{"))
                {
                    // A body starting with { is read as a ServerError and its Message is appended;
                    // any other body is appended verbatim.
                    var error = this._Serializer.Deserialize<Models.ServerError>(new JsonTextReader(new StringReader(strResult)));
                    throw new ApiException(message + " : " + error.Message, error);
                }

                throw new ApiException(message + " : " + strResult, null);
            }
        }

        // Lecture de la réponse Http
        private string HandleHttpResponseString(HttpWebResponse httpResponse)
        {
            // Gestion standard des erreurs HTTP
            HandleHttpErrors(httpResponse);

            // Returns the raw body as text, which is empty when the server sent none.
            using (var stReceive = httpResponse.GetResponseStream())
            {
                using (var srReceive = new StreamReader(stReceive))
                {
                    string strResult = srReceive.ReadToEnd();
                    return strResult;
                }
            }
        }

        private Stream HandleHttpResponseStream(HttpWebResponse httpResponse)
        {
            // Gestion standard des erreurs HTTP
            HandleHttpErrors(httpResponse);

            // The stream is handed to the caller, who is responsible for disposing it.
            return httpResponse.GetResponseStream();
        }

        private ResponseType HandleHttpResponse<ResponseType>(HttpWebResponse httpResponse)
        {
            // Gestion standard des erreurs HTTP
            HandleHttpErrors(httpResponse);

            using (var stReceive = httpResponse.GetResponseStream())
            {
                using (var srReceive = new StreamReader(stReceive))
                {
                    using (JsonTextReader jsonReader = new JsonTextReader(srReceive))
                    {
                        // The serializer configured in Init maps the JSON onto ResponseType.
                        return this._Serializer.Deserialize<ResponseType>(jsonReader);
                    }
                }
            }
        }
    }
}
