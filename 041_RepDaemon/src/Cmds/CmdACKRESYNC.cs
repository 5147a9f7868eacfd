/*
 * Handles the "ackresync" command sent on a replication sync session. Validation rejects an
 * isolated daemon, and any session that is not in sync mode, has no service, or has a negative
 * RemoteNUR. Execution reads the words of the packet to find which of the syncing and repairing
 * actions the peer reports. It hands them to the daemon for the session's service while holding a
 * pooled database connection, which is released in finally.
 */
using RepDaemon;
using NetworkLayer;
using System;
using System.Data.Common;

using TemplateObjet;

using RepCommon;
using RepCommon.Constantes;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionBase.Replication;

using NetworkLayer.Comm;
namespace RepDaemon.Cmds
{
    class CmdACKRESYNC : CmdGeneric
    {
        /// <summary>
        /// Because this is false, the base class registers no cancel id, so no ACK_DESC packet is
        /// sent before the answer.
        /// </summary>
        public override bool Cancelable => false;
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = slot.ParentDaemon as RepDaemon;
            var rSessionData = SessionData;
            if (rSessionData == null || rSessionData.Service == null)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);
            DbConnection Connection;
            try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
            catch (Exception err)
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
            }
            try
            {
                Instructions ins = new RepGestionBase.Replication.Instructions();

                RepActions vActions = 0;
                // Words are compared case-insensitively and unknown words are ignored. For
                // example, "Syncing repairing" gives Syncing|Repairing, "foo" gives 0, and an
                // empty payload also gives 0.
                foreach (var s in ReceivedPacket.Data.Split(' '))
                    switch (s.ToLower())
                    {
                        case "syncing": vActions |= RepActions.Syncing; break;
                        case "repairing": vActions |= RepActions.Repairing; break;
                        default: break;
                    }

                // Passes the fixed NeedSync|NeedRepair mask together with the parsed flags, scoped
                // to the service's internal number.
                Daemon.SignalRepActions(OperationTraitment, Connection, RepActions.NeedSync | RepActions.NeedRepair, vActions, SessionData.Service.NoInterne);

            }
            finally
            {
                // Returns the connection to the pool even when SignalRepActions throws; the
                // exception still propagates to the base class.
                Daemon.SqlPool.Delock(Connection);
            }
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ACK_CMD);
        }

        public override string GetQueryCmd()
        {
            return "ackresync";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (((RepDaemon)slot.ParentDaemon).IsIsolated)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_ACCESS_DENIED);
            // SyncSession must be one of the session's mode flags, and a negative RemoteNUR counts
            // as not logged on.
            if (!(SessionData.SessionMode.HasFlag(TypeDeSession.SyncSession)) || SessionData.Service == null || SessionData.Service.RemoteNUR < 0)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);
            return null;
        }
    }

}
