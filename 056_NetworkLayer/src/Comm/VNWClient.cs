using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LoadResources;
using logger;
using RepClient.RepMessaging;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Bout client d'une liaison du protocole binaire : envoie des requêtes et attend leur réponse,
    /// et remet les notices du service à ceux qui les interceptent. A thread of the client reads
    /// everything the service sends, so notices arrive while no query is waiting.
    /// </summary>
    public class VNWClient : VNWEndPoint
    {
        /// <summary>
        /// Receives a notice; returns true when it has dealt with it (the next interceptors of the
        /// same head are then not called). Called on the reading thread of the client.
        /// </summary>
        public delegate bool NoticeInterceptor(VNWClient Client, string NoticeHead, string NoticeData);

        public OpenConfig Config { get; private set; }

        public ULog Logs { get; set; } = ULog.AppLog;

        TcpClient _Tcp;
        int _LastId;
        int _Connected;
        readonly ConcurrentDictionary<int, BlockingCollection<VNWPacket>> _Waiting = new ConcurrentDictionary<int, BlockingCollection<VNWPacket>>();
        readonly Dictionary<string, List<NoticeInterceptor>> _Interceptors = new Dictionary<string, List<NoticeInterceptor>>(StringComparer.OrdinalIgnoreCase);

        public bool Connected
        {
            get { return _Connected == 1; }
        }

        /// <summary>
        /// Connects to the service (TCP) and starts reading.
        /// </summary>
        public virtual void Open(OpenConfig config)
        {
            Config = config;
            TcpClient tcp = null;
            foreach (var address in Dns.GetHostAddresses(config.URL.Host))
            {
                tcp = new TcpClient(address.AddressFamily);
                try
                {
                    if (tcp.ConnectAsync(address, config.URL.Port).Wait(config.ConnectTimeout))
                        break;
                }
                catch (AggregateException)
                {
                }
                tcp.Close();
                tcp = null;
            }
            if (tcp == null)
                throw new IOException(LoadPack.StringFormat("Connexion impossible à {0}", config.URL.ToString(false)));
            tcp.NoDelay = true;
            _Tcp = tcp;

            var remote = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address;
            EndPointCaps.TypeNetwork = VNWNetworks.GetNetPath(remote);
            EndPointCaps.IsNetworkSure = EndPointCaps.TypeNetwork == VNWTypeNetPath.CST_VTNETP_ENDPOINT;

            AttachStream(tcp.GetStream(), null);
            _Connected = 1;
            new Thread(ReadLoop) { IsBackground = true, Name = "VNW-client " + config.URL.ToString(false) }.Start();
        }

        /// <summary>
        /// Hands the notices with this head to the interceptor.
        /// </summary>
        public void InterceptNotice(string noticeHead, NoticeInterceptor interceptor)
        {
            lock (_Interceptors)
            {
                List<NoticeInterceptor> list;
                if (!_Interceptors.TryGetValue(noticeHead, out list))
                    _Interceptors[noticeHead] = list = new List<NoticeInterceptor>();
                list.Add(interceptor);
            }
        }

        /// <summary>
        /// Sends a query and waits for its answer: the packets received for it, the final line
        /// (code 250 or more) last. Throws IOException when the link is lost, CancelException when
        /// the traitment is cancelled (the service is then asked, with ABORT, to cancel the
        /// command when it has given a cancel ID).
        /// </summary>
        public List<VNWPacket> Query(ProgressTraitment tt, VNWPacket query)
        {
            query.Id = Interlocked.Increment(ref _LastId);
            var answers = new BlockingCollection<VNWPacket>();
            _Waiting[query.Id] = answers;
            if (!Connected)
            {
                _Waiting.TryRemove(query.Id, out answers);
                throw new IOException(LoadPack.Translate("Liaison fermée"));
            }
            var received = new List<VNWPacket>();
            string cancelId = null;
            try
            {
                WritePacket(query);
                var cancel = tt != null ? tt.CancellationToken : CancellationToken.None;
                while (true)
                {
                    VNWPacket answer;
                    try
                    {
                        answer = answers.Take(cancel);
                    }
                    catch (InvalidOperationException)
                    {
                        throw new IOException(LoadPack.Translate("Liaison perdue avec le service"));
                    }
                    catch (OperationCanceledException)
                    {
                        if (cancelId != null)
                            Send(VNWPacket.BuildQuery("ABORT", cancelId));
                        tt.CancelCheck();
                        throw new CancelException();
                    }
                    received.Add(answer);
                    if (answer.Code == (int)RepProtocol.ACK_DESC)
                        cancelId = answer.Data;
                    if (answer.IsFinal)
                        return received;
                }
            }
            finally
            {
                BlockingCollection<VNWPacket> removed;
                _Waiting.TryRemove(query.Id, out removed);
            }
        }

        /// <summary>
        /// Sends a query without waiting for its answer (which is dropped).
        /// </summary>
        public void Send(VNWPacket query)
        {
            query.Id = Interlocked.Increment(ref _LastId);
            try
            {
                WritePacket(query);
            }
            catch (IOException)
            {
            }
        }

        void ReadLoop()
        {
            try
            {
                VNWPacket packet;
                while ((packet = ReadPacket()) != null)
                {
                    if (packet.IsNotice)
                        DeliverNotice(packet);
                    else
                    {
                        BlockingCollection<VNWPacket> answers;
                        if (_Waiting.TryGetValue(packet.Id, out answers))
                            answers.Add(packet);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Connected)
                    Logs.Debug("Liaison avec {0} interrompue : {1}", Config.URL.ToString(false), ex.Message);
            }
            finally
            {
                Disconnect();
            }
        }

        void DeliverNotice(VNWPacket notice)
        {
            NoticeInterceptor[] interceptors;
            lock (_Interceptors)
            {
                List<NoticeInterceptor> list;
                if (!_Interceptors.TryGetValue(notice.Query, out list))
                    return;
                interceptors = list.ToArray();
            }
            foreach (var interceptor in interceptors)
            {
                try
                {
                    if (interceptor(this, notice.Query, notice.Data))
                        return;
                }
                catch (Exception ex)
                {
                    Logs.Warning(ex, "Erreur au traitement de la notice {0}", notice.Query);
                }
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public virtual void Close()
        {
            Disconnect();
        }

        void Disconnect()
        {
            if (Interlocked.Exchange(ref _Connected, 0) == 0)
                return;
            try
            {
                LinkStream?.Close();
            }
            catch (IOException)
            {
            }
            _Tcp?.Close();
            foreach (var answers in _Waiting.Values)
                answers.CompleteAdding();
            OnDisconnected();
        }

        /// <summary>
        /// The link has ended, on either side.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }
    }
}
