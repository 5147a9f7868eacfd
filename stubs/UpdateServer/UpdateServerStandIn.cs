// Stand-in for the release server (updates.example/licence-validation/releases.php) that
// UpdateGrabber asks for new versions, their change notes and their packages. It serves the
// packages of a folder: polaris_<version>.zip, with its notes in polaris_<version>.zip.ChangeLog.
// It listens on 127.0.0.1 only; point UpdateGrabber.ServerURL at Url.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using TemplateObjet;

namespace Stubs.UpdateServer
{
    public class UpdateServerStandIn : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Packages;
        private readonly Thread _Thread;

        /// <summary>
        /// Adresse à donner à UpdateGrabber.ServerURL (ends with "/").
        /// </summary>
        public readonly string Url;

        public UpdateServerStandIn(string packagesFolder)
        {
            _Packages = packagesFolder;
            int port;
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/licence-validation/";
            _Listener.Prefixes.Add(Url);
            _Listener.Start();
            _Thread = new Thread(Serve) { IsBackground = true };
            _Thread.Start();
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _Listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                try { Answer(context); }
                catch { context.Response.StatusCode = 500; }
                finally { context.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    query = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            string file = Path.GetFileName(query["file"] ?? "");
            switch (query["a"])
            {
                case "info":
                    // The newest package of the branch asked ("v" = major version), or NONE.
                    var newest = Directory.GetFiles(_Packages, "polaris_" + query["v"] + ".*.zip")
                        .Select(Path.GetFileName).OrderBy(n => n, new NaturalComparer()).LastOrDefault();
                    Write(context, Encoding.UTF8.GetBytes(newest ?? "NONE"));
                    break;
                case "down":
                case "cl":
                    if (file != "" && File.Exists(Path.Combine(_Packages, file)))
                        Write(context, File.ReadAllBytes(Path.Combine(_Packages, file)));
                    else
                        context.Response.StatusCode = 404;
                    break;
                default:
                    context.Response.StatusCode = 400;
                    break;
            }
        }

        private static void Write(HttpListenerContext context, byte[] body)
        {
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            _Listener.Stop();
            _Listener.Close();
        }
    }
}
