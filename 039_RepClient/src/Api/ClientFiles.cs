/*
 * Fetches photos from another replication service through its legacy media API. Init must set the
 * host before any fetch, or PhotoRequest throws InvalidOperationException; the token and
 * fingerprint set afterwards apply to each request built later. Each fetch builds one GET request
 * and waits for the response. It copies the response headers into the caller's transfer info, then
 * hands the open body to the callback. Body and response are disposed once the callback returns,
 * in both the synchronous and asynchronous forms.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using RepCommon;
using TemplateObjet.API;

namespace RepClient.Api
{
    /// <summary>
    /// Client des médias d'un autre service de réplication (its legacy API
    /// /core/api/Medias.*), such as the parent service a store fetches the photos from. An answer
    /// other than 200 throws the WebException of the response (404: no such photo).
    /// </summary>
    public class ClientFiles : IApiClient
    {
        /// <summary>
        /// Réponse reçue : its body is readable only during the callback.
        /// </summary>
        public class ResponseArgs
        {
            public readonly HttpWebResponse Response;
            public readonly Stream ResponseStream;

            public ResponseArgs(HttpWebResponse Response, Stream ResponseStream)
            {
                this.Response = Response;
                this.ResponseStream = ResponseStream;
            }
        }

        /// <summary>
        /// Null until Init; PhotoRequest refuses to build a request without it.
        /// </summary>
        private Uri _Host;
        private string _SessionToken;
        private string _Fingerprint;

        public void Init(Uri host)
        {
            _Host = host;
        }

        public void SetSessionToken(string token)
        {
            _SessionToken = token;
        }

        /// <summary>
        /// Empreinte du certificat que le serveur doit présenter ; null accepts the certificates
        /// the system trusts.
        /// </summary>
        public void SetPinnedCertificate(string fingerprint)
        {
            _Fingerprint = fingerprint;
        }

        /// <summary>
        /// Photo de ce numéro, à cette taille (Medias.FetchPhoto).
        /// </summary>
        public void MediaGetPhoto(Action<ResponseArgs> Callback, long NoPhoto, PhotoSize PhotoSize, RestJsonApiArgs args = null)
        {
            HttpWebRequest request = PhotoRequest(NoPhoto, PhotoSize, args);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Receive(response, args);
                // The body is disposed before the response, whether the callback returns or
                // throws, so the callback must copy whatever it needs from it.
                using (Stream body = response.GetResponseStream())
                    Callback(new ResponseArgs(response, body));
            }
        }

        public async Task MediaGetPhotoAsync(Func<ResponseArgs, Task> Callback, long NoPhoto, PhotoSize PhotoSize, RestJsonApiArgs args = null)
        {
            HttpWebRequest request = PhotoRequest(NoPhoto, PhotoSize, args);
            // ConfigureAwait(false) lets the rest, callback included, run without the caller's
            // synchronization context.
            using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
            {
                Receive(response, args);
                using (Stream body = response.GetResponseStream())
                    await Callback(new ResponseArgs(response, body)).ConfigureAwait(false);
            }
        }

        private HttpWebRequest PhotoRequest(long NoPhoto, PhotoSize PhotoSize, RestJsonApiArgs args)
        {
            if (_Host == null)
                throw new InvalidOperationException("Le service des médias n'est pas connu");
            var url = new Uri(_Host, string.Format(CultureInfo.InvariantCulture, "/core/api/Medias.FetchPhoto?noPhoto={0}&photoSize={1}", NoPhoto, PhotoSize));
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            if (_SessionToken != null)
                request.Headers["X-API-Token"] = _SessionToken;
            // The callback is set on this request only; without a fingerprint the default
            // certificate validation applies.
            if (_Fingerprint != null)
                request.ServerCertificateValidationCallback = PinnedCertificate;
            if (args?.Timeout != null)
                request.Timeout = args.Timeout.Value;
            if (args?.AllowReadStreamBuffering != null)
                request.AllowReadStreamBuffering = args.AllowReadStreamBuffering.Value;
            return request;
        }

        private bool PinnedCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Only the hash decides here: the chain and the policy errors are not consulted. Hex
            // case is ignored, so an uppercase or a lowercase fingerprint matches alike.
            return certificate != null && string.Equals(certificate.GetCertHashString(), _Fingerprint, StringComparison.OrdinalIgnoreCase);
        }

        private static void Receive(HttpWebResponse response, RestJsonApiArgs args)
        {
            // Headers are copied before the body is read, so the caller has them even if the
            // callback then fails.
            if (args?.XferInfo != null)
                args.XferInfo.Headers = response.Headers;
        }
    }
}
