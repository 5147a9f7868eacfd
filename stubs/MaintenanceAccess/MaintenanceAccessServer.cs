// Stand-in for the outside maintenance-access server (licensing.example, «licence-validation/
// ?action=maintenance-access-start»), which the PASS command and the web `{maintenance}` login ask
// before they let a maintenance user in. Like a licence server here, it refuses every request: no
// maintenance session is ever granted. The service is pointed at it by CmdPASS.MaintenanceAccessURL.
namespace MaintenanceAccess
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// A small HTTP server on the loopback that answers every query with a refusal («KO» and the
    /// reason, where the real server answers «OK» and a signed grant).
    /// </summary>
    public class MaintenanceAccessServer : IDisposable
    {
        readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Base URL of the stand-in, in the form the service's setting takes.
        /// </summary>
        public string Url { get; }

        public MaintenanceAccessServer()
        {
            _Listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_Listener.LocalEndpoint).Port + "/licence-validation/";
            new Thread(Accept) { IsBackground = true, Name = "maintenance-access stand-in" }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _Listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(o => Answer(client));
                }
            }
            catch (SocketException)
            {
                // The listener has been stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        static void Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                        // headers: nothing in them changes the answer
                    }
                    string action = "";
                    int query = requestLine.IndexOf('?');
                    if (query >= 0)
                        foreach (string pair in requestLine.Substring(query + 1).Split(' ')[0].Split('&'))
                            if (pair.StartsWith("action="))
                                action = Uri.UnescapeDataString(pair.Substring("action=".Length));

                    byte[] body = Encoding.UTF8.GetBytes("KO\n" + (action == "" ? "no action" : action) + " refused: no maintenance access is granted\n");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
        }
    }
}
