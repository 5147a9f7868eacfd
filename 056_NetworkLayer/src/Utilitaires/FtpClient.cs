using System;
using System.IO;
using System.Net;
using LoadResources;
using RepClient;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Sends files to a folder of an FTP server (URL: ftp://user:password@host:port/folder),
    /// through the HTTP proxy given if any.
    /// </summary>
    public class FtpClient
    {
        readonly VNWURL _Proxy;

        /// <summary>
        /// The server and its folder.
        /// </summary>
        public VNWURL URL { get; set; }

        public FtpClient(VNWURL proxy)
        {
            _Proxy = proxy;
        }

        Uri FileUri(string name)
        {
            var uri = new UriBuilder("ftp", URL.Host, URL.Port > 0 ? URL.Port : 21, (URL.Path ?? "").TrimEnd('/') + "/" + name);
            return uri.Uri;
        }

        FtpWebRequest Request(string name, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(FileUri(name));
            request.Method = method;
            request.Credentials = new NetworkCredential(string.IsNullOrEmpty(URL.User) ? "anonymous" : URL.User, URL.Password ?? "");
            request.UseBinary = true;
            request.KeepAlive = false;
            if (_Proxy != null)
                request.Proxy = _Proxy.CreateProxyFromURL();
            return request;
        }

        /// <summary>
        /// Checks that the server takes the login (lists the folder).
        /// </summary>
        public void Login(ProgressTraitment tt)
        {
            using (tt.Doing("Connexion à {0}", URL.ToSecureString()))
            using (var response = (FtpWebResponse)Request("", WebRequestMethods.Ftp.ListDirectory).GetResponse())
                tt.Logs.Debug("FTP : {0}", response.StatusDescription);
        }

        public void DeleteRemoteFile(ProgressTraitment tt, string name)
        {
            using (tt.Doing("Suppression de {0}", name))
            using (Request(name, WebRequestMethods.Ftp.DeleteFile).GetResponse())
            {
            }
        }

        public void Upload(ProgressTraitment tt, string localFile, string remoteName)
        {
            using (var doing = tt.Doing("Envoi de {0}", remoteName))
            {
                var request = Request(remoteName, WebRequestMethods.Ftp.UploadFile);
                using (var source = File.OpenRead(localFile))
                {
                    request.ContentLength = source.Length;
                    using (var target = request.GetRequestStream())
                    {
                        var buffer = new byte[64 * 1024];
                        long done = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            tt.CancelCheck();
                            target.Write(buffer, 0, read);
                            done += read;
                            doing.SetProgress("{0:P0}", source.Length == 0 ? 1.0 : (double)done / source.Length);
                        }
                    }
                }
                using (request.GetResponse())
                {
                }
            }
        }

        /// <summary>
        /// Nothing stays open between the requests.
        /// </summary>
        public void Close()
        {
        }
    }
}
