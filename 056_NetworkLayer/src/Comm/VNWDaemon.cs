using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using LoadResources;
using logger;
using NetworkLayer.Stats;
using TemplateObjet;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Service du protocole binaire : les commandes qu'il accepte, les liaisons (VNWSlot) ouvertes
    /// chez lui, son certificat, ses statistiques, et son cycle de vie (Start, Stop).
    /// <para>The daemon does not listen by itself: whoever accepts a connection hands it over with
    /// new VNWSlot(daemon, socket, stream, bytesAlreadyRead).Start().</para>
    /// </summary>
    public class VNWDaemon
    {
        const int DefaultSlotsMaximum = 100;

        public delegate void ActionMsgHandler(VNWDaemon Daemon, VNWSlot Slot, VNWPacket SourcePacket, VNWDaemonAction Action, out VNWPacket PacketToReturn);
        public delegate void CreationContextHandler(VNWDaemon Daemon, VNWSlot Slot);
        public delegate void DetachedSlotHandler(ProgressTraitment tt, VNWDaemon Daemon, VNWSlot Slot);
        public delegate void DaemonStateHandler(VNWDaemon Daemon);

        /// <summary>
        /// The network layer refuses a query by itself; a handler may set the answer to send
        /// (null: the layer's own).
        /// </summary>
        public event ActionMsgHandler ActionMsg;

        /// <summary>
        /// A slot starts, before its first query: the place to set its ContextData.
        /// </summary>
        public event CreationContextHandler CreationContext;

        /// <summary>
        /// A slot has ended.
        /// </summary>
        public event DetachedSlotHandler DetachedSlot;

        public event DaemonStateHandler DaemonStarted;
        public event DaemonStateHandler DaemonStopped;

        public ULog Logs { get; protected set; }

        public VNWQueriesCollection Queries { get; } = new VNWQueriesCollection();

        /// <summary>
        /// Certificate (with its RSA private key) that identifies the service; the peers send keys
        /// and challenges crypted with its public key.
        /// </summary>
        public X509Certificate2 ServiceCertificate { get; set; }

        public VNWDaemonStats MainStats { get; } = new VNWDaemonStats(LoadPack.Translate("Total des liaisons"));

        /// <summary>
        /// Time (local) of the last Start.
        /// </summary>
        public DateTime OnlineSince { get; private set; } = DateTime.Now;

        readonly List<VNWSlot> _Slots = new List<VNWSlot>();
        int _LastSlotId;
        bool _Stopping;

        public VNWDaemon(ULog logs = null)
        {
            Logs = logs ?? ULog.AppLog;
        }

        #region Slots

        /// <summary>
        /// The slots open now.
        /// </summary>
        public VNWSlot[] Slots
        {
            get { lock (_Slots) return _Slots.ToArray(); }
        }

        /// <summary>
        /// Above this number of open slots, new connections are closed at once.
        /// </summary>
        public int NbSlotsMaximum { get; private set; } = DefaultSlotsMaximum;

        public void AllocateSlots(ProgressTraitment tt, int maximum)
        {
            NbSlotsMaximum = maximum;
            tt?.Logs.Debug("Nombre maximum de liaisons : {0}", maximum);
        }

        public VNWSlot FindSlotById(int id)
        {
            lock (_Slots)
                return _Slots.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Tells the client why (notice «KICKED», data: the reason) and closes the slot.
        /// </summary>
        public void KickSlot(ProgressTraitment tt, Enum reason, VNWSlot slot)
        {
            if (slot == null)
                return;
            (tt?.Logs ?? Logs).Info("Déconnexion forcée de {0} : {1}", slot, reason);
            slot.TrySendPacket(tt, VNWPacket.BuildNotice("KICKED", Convert.ToString(reason)));
            slot.Close();
        }

        public void KickSlots(ProgressTraitment tt, Enum reason, IEnumerable<VNWSlot> slots)
        {
            foreach (var slot in slots.ToList())
                KickSlot(tt, reason, slot);
        }

        internal int NewSlotId()
        {
            lock (_Slots)
                return ++_LastSlotId;
        }

        internal bool Attach(VNWSlot slot)
        {
            lock (_Slots)
            {
                if (_Slots.Count >= NbSlotsMaximum)
                    return false;
                _Slots.Add(slot);
            }
            CreationContext?.Invoke(this, slot);
            return true;
        }

        internal void Detach(VNWSlot slot)
        {
            lock (_Slots)
                _Slots.Remove(slot);
            var handlers = DetachedSlot;
            if (handlers != null)
                using (var tt = new ProgressTraitment(LString.From("Fin de la liaison {0}", slot), null, slot.Logs))
                    handlers(tt, this, slot);
        }

        /// <summary>
        /// While the daemon stops, a query is answered through ActionMsg (CloseSession) and its
        /// slot closed. Returns the answer to send.
        /// </summary>
        internal bool RefuseQuery(VNWSlot slot, VNWPacket query, out VNWPacket answer)
        {
            answer = null;
            if (!_Stopping)
                return false;
            ActionMsg?.Invoke(this, slot, query, VNWDaemonAction.CloseSession, out answer);
            if (answer == null)
                answer = VNWPacket.BuildResponse(query, RepClient.RepMessaging.RepProtocol.INFO_LOG_CLOSED,
                    LoadPack.Translate("Le service s'arrête"));
            return true;
        }

        #endregion

        /// <summary>
        /// A path for a temporary file or folder, unique, not created.
        /// </summary>
        public virtual string GetNewTmpFilename()
        {
            return Path.Combine(Path.GetTempPath(), "vnw-" + Guid.NewGuid().ToString("N") + ".tmp");
        }

        #region Cycle de vie

        /// <summary>
        /// OnStart, then (if it agreed) DaemonStarted and OnStarted. A CancelException from
        /// OnStarted stops the daemon. False if the daemon did not start.
        /// </summary>
        public bool Start()
        {
            _Stopping = false;
            OnlineSince = DateTime.Now;
            if (!OnStart())
                return false;
            DaemonStarted?.Invoke(this);
            try
            {
                OnStarted();
            }
            catch (CancelException)
            {
                Stop();
                return false;
            }
            return true;
        }

        /// <summary>
        /// From here on, queries are refused; then OnStop, and DaemonStopped.
        /// </summary>
        public void Stop()
        {
            _Stopping = true;
            if (OnStop())
                DaemonStopped?.Invoke(this);
        }

        protected virtual bool OnStart()
        {
            return true;
        }

        protected virtual void OnStarted()
        {
        }

        /// <summary>
        /// Closes the slots still open.
        /// </summary>
        protected virtual bool OnStop()
        {
            foreach (var slot in Slots)
                slot.Close();
            return true;
        }

        #endregion
    }
}
