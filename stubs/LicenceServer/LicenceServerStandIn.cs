// Stand-in for the licence server (licence-server.example/licence-validation/) that
// MagLicenceExchanger signals the service's use to. Like every licence server stand-in it always
// refuses: the check answers the Disallow action, every other call the error answer "-1". Each
// answer carries a new salt, as the real server does. It listens on 127.0.0.1 only; point
// MagLicenceExchanger.ServerURL at Url.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using RepDaemon.Utilitaires;

namespace Stubs.LicenceServer
{
    public class LicenceServerStandIn : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly Thread _Thread;
        private int _Calls;

        public readonly string Url;

        /// <summary>
        /// Nombre de requêtes reçues.
        /// </summary>
        public int Calls { get { return _Calls; } }

        public LicenceServerStandIn()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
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
                try
                {
                    Interlocked.Increment(ref _Calls);
                    string salt = Guid.NewGuid().ToString("N");
                    string answer = context.Request.HttpMethod == "GET" && context.Request.QueryString["action"] == "check"
                        ? "<?xml version=\"1.0\"?><response><actions><action>" + (int)SignalResponses.Disallow + "</action></actions><salt>" + salt + "</salt></response>"
                        : "-1:" + salt;
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch { context.Response.StatusCode = 500; }
                finally { context.Response.Close(); }
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
            _Listener.Close();
        }
    }
}
