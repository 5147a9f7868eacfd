using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LoadResources;
using logger;
using NetworkLayer.Stats;
using RepClient.RepMessaging;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Liaison d'un client avec le service : lit ses requêtes, exécute chacune (IVNWQuery) sur un
    /// thread à elle, et envoie réponses et notices.
    /// </summary>
    public class VNWSlot : VNWEndPoint
    {
        public class BeforeQueryExecutionArgs
        {
            public readonly VNWSlot Slot;
            public readonly VNWPacket Packet;

            public BeforeQueryExecutionArgs(VNWSlot slot, VNWPacket packet)
            {
                Slot = slot;
                Packet = packet;
            }
        }

        public delegate void BeforeQueryExecutionHandler(BeforeQueryExecutionArgs msg);

        /// <summary>
        /// Raised for each query received, before it is looked up.
        /// </summary>
        public event BeforeQueryExecutionHandler BeforeQueryExecution;

        public VNWDaemon ParentDaemon { get; }

        /// <summary>
        /// Data of the session, set by the daemon's CreationContext handlers.
        /// </summary>
        public object ContextData { get; set; }

        /// <summary>
        /// Language of the texts sent to this client.
        /// </summary>
        public CultureInfo SlotCulture { get; set; } = LoadPack.CurrentCulture;

        public ULog Logs { get; }

        public int Id { get; }

        /// <summary>
        /// What the slot is for, once known («REP service», «FE user»…); shown by ToString.
        /// </summary>
        public string SlotName { get; set; } = "";

        public string RemoteHostIP { get; }
        public int RemoteHostPort { get; }
        public bool IsIPv6 { get; }

        /// <summary>
        /// «address:port» of the client.
        /// </summary>
        public string RemoteName
        {
            get { return (IsIPv6 ? "[" + RemoteHostIP + "]" : RemoteHostIP) + ":" + RemoteHostPort; }
        }

        string _RemoteDNSName;

        /// <summary>
        /// Name of the client's address (its address when it has none).
        /// </summary>
        public string RemoteDNSName
        {
            get
            {
                if (_RemoteDNSName == null)
                {
                    try
                    {
                        _RemoteDNSName = Dns.GetHostEntry(_RemoteAddress).HostName;
                    }
                    catch (SocketException)
                    {
                        _RemoteDNSName = RemoteHostIP;
                    }
                }
                return _RemoteDNSName;
            }
        }

        /// <summary>
        /// The slot is connected.
        /// </summary>
        public bool Online { get; private set; }

        /// <summary>
        /// The end of the slot is written in the journal.
        /// </summary>
        public bool LogDisconnect { get; set; }

        /// <summary>
        /// A slot of the binary protocol is not an HTTP connection.
        /// </summary>
        public bool IsHTTPConnection
        {
            get { return false; }
        }

        /// <summary>
        /// Time (UTC) of the connection.
        /// </summary>
        public DateTime CreatedAt { get; } = DateTime.UtcNow;

        DateTime _LastReceived = DateTime.UtcNow;

        /// <summary>
        /// Time since the last packet received.
        /// </summary>
        public TimeSpan IdleSince
        {
            get { return DateTime.UtcNow - _LastReceived; }
        }

        readonly Socket _Socket;
        readonly IPAddress _RemoteAddress;
        readonly List<ProgressTraitment> _Running = new List<ProgressTraitment>();
        readonly Queue<VNWPacket> _Planned = new Queue<VNWPacket>();
        bool _PlannedSending;
        int _Closed;

        /// <summary>
        /// A slot on a connection that has been accepted.
        /// </summary>
        /// <param name="bytesRead">What was already read from the stream (to sniff the
        /// protocol); read again as the start of the first packet.</param>
        public VNWSlot(VNWDaemon daemon, Socket socket, Stream stream, byte[] bytesRead)
        {
            ParentDaemon = daemon;
            _Socket = socket;
            Id = daemon.NewSlotId();

            var remote = (IPEndPoint)socket.RemoteEndPoint;
            _RemoteAddress = remote.Address.IsIPv4MappedToIPv6 ? remote.Address.MapToIPv4() : remote.Address;
            RemoteHostIP = _RemoteAddress.ToString();
            RemoteHostPort = remote.Port;
            IsIPv6 = _RemoteAddress.AddressFamily == AddressFamily.InterNetworkV6;

            EndPointCaps.TypeNetwork = VNWNetworks.GetNetPath(_RemoteAddress);
            EndPointCaps.IsNetworkSure = EndPointCaps.TypeNetwork == VNWTypeNetPath.CST_VTNETP_ENDPOINT;

            Logs = daemon.Logs.CreateLogOperation("slot-" + Id);
            Logs.SetInformation(endPoint: new IPEndPoint(_RemoteAddress, RemoteHostPort));
            Stats = new VNWLinkDuplexStats(daemon.MainStats, RemoteName);

            AttachStream(stream, bytesRead);
        }

        /// <summary>
        /// Joins the daemon and starts reading the queries on a thread of the slot. When the
        /// daemon has no room left, the connection is closed.
        /// </summary>
        public void Start()
        {
            Online = true;
            if (!ParentDaemon.Attach(this))
            {
                Logs.Warning("Nombre maximum de liaisons atteint ({0}), connexion de {1} refusée", ParentDaemon.NbSlotsMaximum, RemoteName);
                Online = false;
                CloseLink();
                return;
            }
            new Thread(ReadLoop) { IsBackground = true, Name = "VNW-" + Id }.Start();
        }

        void ReadLoop()
        {
            try
            {
                VNWPacket packet;
                while ((packet = ReadPacket()) != null)
                {
                    _LastReceived = DateTime.UtcNow;
                    if (packet.Kind == VNWPacket.PacketKind.Query)
                        Dispatch(packet);
                }
            }
            catch (Exception ex)
            {
                if (Online)
                    Logs.Debug("Liaison {0} interrompue : {1}", this, ex.Message);
            }
            finally
            {
                Close();
                ParentDaemon.Detach(this);
                if (LogDisconnect)
                    Logs.Info("Déconnexion de {0}", this);
            }
        }

        void Dispatch(VNWPacket query)
        {
            BeforeQueryExecution?.Invoke(new BeforeQueryExecutionArgs(this, query));

            VNWPacket refusal;
            if (ParentDaemon.RefuseQuery(this, query, out refusal))
            {
                TrySendPacket(null, refusal);
                Close();
                return;
            }

            var command = ParentDaemon.Queries.Find(query.Query);
            if (command == null)
            {
                TrySendPacket(null, VNWPacket.BuildResponse(query, RepProtocol.COMMAND_NOT_KNOW,
                    LoadPack.StringFormat("Commande inconnue : {0}", query.Query)));
                return;
            }

            new Thread(() => Execute(command, query)) { IsBackground = true, Name = "VNW-" + Id + "-" + query.Query }.Start();
        }

        void Execute(IVNWQuery command, VNWPacket query)
        {
            using (var tt = new ProgressTraitment(LString.From("Commande {0}", query.Query), null, Logs))
            {
                lock (_Running)
                    _Running.Add(tt);
                try
                {
                    object[] args;
                    var answer = command.ValidateQuery(this, tt, query, out args);
                    if (answer == null)
                        answer = command.ExecuteQuery(this, tt, query, args);
                    if (answer != null)
                        SendPacket(tt, answer);
                }
                catch (Exception ex)
                {
                    if (Online)
                    {
                        Logs.Error(ex, "Erreur à l'exécution de la commande {0}", query.Query);
                        TrySendPacket(tt, VNWPacket.BuildResponse(query, RepProtocol.CmdInternalError, ex.Message));
                    }
                }
                finally
                {
                    lock (_Running)
                        _Running.Remove(tt);
                }
            }
        }

        #region Envoi

        /// <summary>
        /// Sends a packet now; a notice is dropped when the client has turned notices off. Throws
        /// when the link is lost, or VNWPacketCryptMissingKeyException for a packet that must be
        /// crypted on a link without key.
        /// </summary>
        public void SendPacket(ProgressTraitment tt, VNWPacket packet)
        {
            if (packet.IsNotice && (EndPointCaps.ProtocolFlags & VNWCapabilities.PacketOptions.Notices) == 0)
                return;
            if (!Online)
                throw new IOException(LoadPack.StringFormat("Liaison {0} fermée", this));
            WritePacket(packet);
        }

        public void SendPacket(VNWPacket packet)
        {
            SendPacket(null, packet);
        }

        /// <summary>
        /// Sends a packet now; false, instead of an exception, when it could not be.
        /// </summary>
        public bool TrySendPacket(ProgressTraitment tt, VNWPacket packet)
        {
            try
            {
                SendPacket(tt, packet);
                return true;
            }
            catch (Exception ex)
            {
                (tt?.Logs ?? Logs).Debug("Paquet non envoyé à {0} : {1}", this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a packet later, without waiting, in the order planned.
        /// </summary>
        public void PlanPacket(ProgressTraitment tt, VNWPacket packet)
        {
            lock (_Planned)
            {
                _Planned.Enqueue(packet);
                if (_PlannedSending)
                    return;
                _PlannedSending = true;
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                while (true)
                {
                    VNWPacket next;
                    lock (_Planned)
                    {
                        if (_Planned.Count == 0)
                        {
                            _PlannedSending = false;
                            return;
                        }
                        next = _Planned.Dequeue();
                    }
                    TrySendPacket(null, next);
                }
            });
        }

        #endregion

        /// <summary>
        /// Sets the options the client asked for (command OPTIONS).
        /// </summary>
        public void ChangeSlotProtocolOptions(ProgressTraitment tt, VNWCapabilities.PacketOptions options)
        {
            EndPointCaps.ProtocolFlags = options;
            (tt?.Logs ?? Logs).Debug("Options de la liaison {0} : {1}", this, options);
        }

        /// <summary>
        /// Closes the connection; commands still running on the slot are cancelled.
        /// </summary>
        public void Close()
        {
            if (Interlocked.Exchange(ref _Closed, 1) != 0)
                return;
            Online = false;
            lock (_Running)
                foreach (var tt in _Running)
                    tt.SystemCancel();
            CloseLink();
        }

        void CloseLink()
        {
            try
            {
                LinkStream?.Close();
            }
            catch (IOException)
            {
            }
            _Socket.Close();
        }

        public override string ToString()
        {
            return "#" + Id + " " + (SlotName != "" ? SlotName + " " : "") + "(" + RemoteName + ")";
        }
    }
}
