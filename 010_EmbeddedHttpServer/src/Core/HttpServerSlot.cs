/*
 * Runs one TCP listening endpoint of the HTTP server and tracks the client connections it accepts.
 * Start opens the listener and RunAsync then loops on accepting sockets. Each accepted socket is
 * checked against the server's ban list, wrapped in an HttpClientSlot, attached to the shared
 * client set and run without being awaited. StopAsync sets the closed flag, stops the listener,
 * asks the clients to finish, then waits for the accept loop to report that it has stopped.
 */
namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    internal class HttpServerSlot
    {
        internal readonly HttpServer _HttpServer;
        readonly TcpListener _TcpListener;
        internal readonly bool _IsSSL;
        /// <summary>
        /// Set by StopAsync and checked again after each accept, so the loop ends once the listener
        /// is closed.
        /// </summary>
        bool _IsClosed;
        /// <summary>
        /// Set in RunAsync's finally block and polled by StopAsync to learn that the accept loop
        /// has ended.
        /// </summary>
        bool _IsStopped;
        internal readonly IOStats _IOStats;

        public HttpServer HttpServer => this._HttpServer;

        public bool IsSSL => this._IsSSL;

        public IPEndPoint LocalEndPoint => this._TcpListener.LocalEndpoint as IPEndPoint;

        /// <summary>
        /// Every read and write of this set is done while holding a lock on the set itself.
        /// </summary>
        readonly HashSet<HttpClientSlot> _Clients = new HashSet<HttpClientSlot>();

        public HttpServerSlot(HttpServer Server, TcpListener tcpListener, bool isSSL, IOStats statistics)
        {
            this._TcpListener = tcpListener;
            this._HttpServer = Server;
            this._IsSSL = isSSL;
            this._IOStats = statistics;

        }

        /// <summary>
        /// Returns the default value when no listener exists or its endpoint is not an IPEndPoint.
        /// </summary>
        public ListenAddressDirective GetListenAddressDirective()
        {
            var tcpListener = this._TcpListener;
            if (tcpListener != null)
            {
                if (tcpListener.LocalEndpoint is IPEndPoint localEP)
                {
                    return new ListenAddressDirective(localEP.Address, localEP.Port, this.IsSSL);
                }
            }
            return default(ListenAddressDirective);
        }

        public override string ToString()
        {
            var st = new StringBuilder();

            st.Append(this._TcpListener.LocalEndpoint.ToString());
            if (this.IsSSL)
            {
                st.Append(" ssl");
            }
            return st.ToString();
        }

        /// <summary>
        /// A null ipAddress closes every client; otherwise only clients whose remote address equals
        /// it are closed.
        /// </summary>
        public void Close(IPAddress ipAddress = null)
        {
            lock (this._Clients)
            {
                foreach (var client in this._Clients)
                {
                    if (ipAddress == null || ipAddress.Equals(client.RemoteEndPoint.Address))
                    {
                        client.Close();
                    }
                }
            }
        }

        /// <summary>
        /// With maxTimeInSeconds at zero or below, clients are only signalled and the method
        /// returns at once. With 5, it checks the set about once a second for up to 5 seconds, then
        /// force-closes the matching clients that remain.
        /// </summary>
        public async Task FinishAndQuitAsync(IPAddress ipAddress = null, int maxTimeInSeconds = -1)
        {
            lock (this._Clients)
            {
                foreach (var client in this._Clients)
                {
                    if (ipAddress == null || ipAddress.Equals(client.RemoteEndPoint.Address))
                    {
                        client.FinishAndQuit();
                    }
                }
            }

            if (maxTimeInSeconds > 0)
            {
                var endWait = DateTime.UtcNow.AddSeconds(maxTimeInSeconds);

                while (DateTime.UtcNow < endWait)
                {
                    // A matching client still in the set counts as not finished; clients leave the
                    // set through Detach.
                    var closed = true;
                    lock (this._Clients)
                    {
                        foreach (var client in this._Clients)
                        {
                            if (ipAddress == null || ipAddress.Equals(client.RemoteEndPoint.Address))
                            {
                                closed = false;
                                break;
                            }
                        }
                    }
                    if (closed) { return; }
                    await Task.Delay(1000).ConfigureAwait(false);
                }
                this.Close(ipAddress);
            }
        }

        /// <summary>
        /// Appends one usage per current client and does not clear the caller's list.
        /// </summary>
        public void CollectUsages(List<HttpUsage> results)
        {
            lock (this._Clients)
            {
                foreach (var client in this._Clients)
                {
                    results.Add(client.GetUsage());
                }
            }
        }

        internal HttpClientSlot Attach(HttpClientSlot httpClientSlot)
        {
            lock (this._Clients) { this._Clients.Add(httpClientSlot); }
            return httpClientSlot;
        }

        internal HttpClientSlot Detach(HttpClientSlot httpClientSlot)
        {
            lock (this._Clients) { this._Clients.Remove(httpClientSlot); }
            return httpClientSlot;
        }

        internal void Start()
        {
            this._IsClosed = false;
            this._TcpListener.Start();
        }

        /// <summary>
        /// A failing accept escapes the inner try and ends the loop. It is logged only when the
        /// slot was not being closed, so stopping the listener during a pending accept stays
        /// silent.
        /// </summary>
        internal async Task RunAsync()
        {
            try
            {
                this._IsStopped = false;
                for (; !this._IsClosed;)
                {
                    var client = await this._TcpListener.AcceptTcpClientAsync();
                    if (this._IsClosed) { break; }
                    var logs = this._HttpServer.Logs;
                    IPEndPoint ep = null;
                    try
                    {
                        ep = client.Client.RemoteEndPoint as IPEndPoint;
                        logs = this._HttpServer.Logs.CreateLogOperation(null);
                        logs.SetInformation(null, 0, null, 0, ep);

                        // A non-null result means the address is banned; the socket is closed
                        // before any client slot is created.
                        var isBanned = this._HttpServer.GetIsBanned(ep.Address);
                        if (isBanned != null)
                        {
                            client.Close();
                            client.Dispose();
                            continue;
                        }

                        var clientSlot = this.Attach(new HttpClientSlot(this, logs, client));
                        // Not awaited, so the loop goes straight back to accepting while this
                        // client runs concurrently.
                        clientSlot.RunAsync();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        logs.Error(ex, "impossible de démarrer une connexion avec {0}", ep == null ? "?" : ep.ToString());
                        try { client.Close(); } catch { }
                        try { client.Dispose(); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this._IsClosed)
                {
                    this._HttpServer.Logs.Error(ex, "impossible d'écouter sur le support {0}", this);
                }
            }
            finally
            {
                this._IsStopped = true;
            }
        }

        /// <summary>
        /// The timeout is used twice, first for the clients to finish and then for the accept loop
        /// to stop. The total wait can therefore reach about twice its value before the
        /// TimeoutException.
        /// </summary>
        internal async Task StopAsync(int timeout = 30)
        {
            this._IsClosed = true;
            this._TcpListener.Stop();
            await this.FinishAndQuitAsync(null, timeout);
            var endWait = DateTime.UtcNow.AddSeconds(timeout);

            while (DateTime.UtcNow < endWait)
            {
                if (this._IsStopped) { return; }
                await Task.Delay(1000).ConfigureAwait(false);
            }
            throw new TimeoutException();
        }

    }

}
