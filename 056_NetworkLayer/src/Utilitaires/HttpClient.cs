using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Client HTTP (WebClient qui garde ses cookies) : envoi de flux et de fichiers, téléchargement
    /// avec reprise, jeton «Bearer». Relative addresses are taken from BaseAddress.
    /// </summary>
    public class HttpClient : CookieAwareWebClient
    {
        string _Bearer;

        /// <summary>
        /// Redirections are followed.
        /// </summary>
        public bool AllowAutoRedirect { get; set; } = true;

        /// <summary>
        /// Sends «Authorization: Bearer token» with every request.
        /// </summary>
        public void SetBearer(string token)
        {
            _Bearer = token;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var http = request as HttpWebRequest;
            if (http != null)
                http.AllowAutoRedirect = AllowAutoRedirect;
            if (_Bearer != null)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _Bearer;
            return request;
        }

        /// <summary>
        /// A request to an address (relative to BaseAddress), with arguments added to its query
        /// string; the caller sets its method and body.
        /// </summary>
        public WebRequest GetWebRequest(string address, NameValueCollection query)
        {
            var uri = new UriBuilder(Resolve(address));
            if (query != null && query.Count > 0)
            {
                var text = new StringBuilder(uri.Query.TrimStart('?'));
                foreach (string key in query)
                {
                    if (text.Length > 0)
                        text.Append('&');
                    text.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(query[key] ?? ""));
                }
                uri.Query = text.ToString();
            }
            return GetWebRequest(uri.Uri);
        }

        Uri Resolve(string address)
        {
            if (string.IsNullOrEmpty(BaseAddress))
                return new Uri(address);
            return new Uri(new Uri(BaseAddress), address);
        }

        /// <summary>
        /// Posts a stream as the body of a request; returns the text of the response.
        /// </summary>
        /// <param name="length">Length of the data, -1 when unknown (the body is then sent in
        /// chunks).</param>
        /// <param name="progression">The traitment shows the progress of the sending.</param>
        public string Upload(ProgressTraitment tt, string address, Stream source, long length, bool progression, string contentType)
        {
            var request = (HttpWebRequest)GetWebRequest(address, null);
            request.Method = "POST";
            request.ContentType = contentType;
            if (length >= 0)
                request.ContentLength = length;
            else
                request.SendChunked = true;
            using (var body = request.GetRequestStream())
            {
                if (tt != null)
                    tt.Copy(source, body, length, progression: progression);
                else
                    source.CopyTo(body);
            }
            return ReadResponse(request);
        }

        /// <summary>
        /// Posts a file as a form field «file» (multipart/form-data), sent in chunks; returns the
        /// text of the response.
        /// </summary>
        public string ChunkUploadFile(string address, string fileName, Stream source)
        {
            string boundary = "----vnw" + Guid.NewGuid().ToString("N");
            var request = (HttpWebRequest)GetWebRequest(address, null);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.SendChunked = true;
            using (var body = request.GetRequestStream())
            {
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n"
                    + "Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n");
                body.Write(head, 0, head.Length);
                source.CopyTo(body);
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(tail, 0, tail.Length);
            }
            return ReadResponse(request);
        }

        string ReadResponse(WebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Downloads an address into a file; returns the file. When the connection breaks, the
        /// download is tried again, up to attempts times in all, from where it stopped when resume
        /// is set. An HTTP error is not tried again.
        /// </summary>
        /// <param name="destination">The file, or a folder: the file then takes the name the
        /// server gives, or the last part of the address.</param>
        public string Download(ProgressTraitment tt, string address, string destination, bool resume, int attempts)
        {
            string file = null;
            long done = 0;
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    var request = (HttpWebRequest)GetWebRequest(address, null);
                    if (resume && done > 0)
                        request.AddRange(done);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (file == null)
                            file = Directory.Exists(destination) ? Path.Combine(destination, FileName(response)) : destination;
                        bool append = response.StatusCode == HttpStatusCode.PartialContent;
                        long total = response.ContentLength < 0 ? -1 : response.ContentLength + (append ? done : 0);
                        using (var output = new FileStream(file, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        using (var input = response.GetResponseStream())
                        {
                            if (tt != null)
                                tt.Copy(input, output, response.ContentLength, infoResumeAt: append ? done : 0, infoResumeTotalLength: total);
                            else
                                input.CopyTo(output);
                        }
                        return file;
                    }
                }
                catch (WebException ex) when (ex.Response == null && attempt < attempts)
                {
                    tt?.Logs.Warning("Téléchargement de {0} interrompu ({1}), nouvel essai...", address, ex.Message);
                    done = file != null && File.Exists(file) ? new FileInfo(file).Length : 0;
                }
            }
        }

        static string FileName(HttpWebResponse response)
        {
            string disposition = response.Headers["Content-Disposition"];
            if (disposition != null)
            {
                int start = disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
                if (start >= 0)
                    return Path.GetFileName(disposition.Substring(start + "filename=".Length).Trim().Trim('"', ';'));
            }
            return Path.GetFileName(Uri.UnescapeDataString(response.ResponseUri.AbsolutePath));
        }
    }
}
