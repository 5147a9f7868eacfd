/*
 * Handles publishrepmap, by which a replication peer sends its replication map. The map becomes
 * the session SendSupplier's RemoteMap, which askjob requires. Then the supplier's cache is reset
 * and FindKeySteps runs on a pooled SQL connection. Any failure in these steps is logged and
 * answered BAD_FORMAT, including failures that come from SQL rather than from the map text.
 */
using System;
using logger;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication.Utilities;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    internal class CmdPUBLISHREPMAP : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var Paren = (RepDaemon)slot.ParentDaemon;

            using (OperationTraitment.Doing("Mise en place de la cartographie de la réplication")) {

            try
            {
                SessionData.Service.SendSupplier.RemoteMap = RepMap.CreateFromString(ReceivedPacket.Data);
                // RemoteMap is assigned before the reset, so it stays in place if a later step
                // throws.
                SessionData.Service.SendSupplier.ResetCache(OperationTraitment);

                 var SQLCon = Paren.SqlPool.GetConnection(OperationTraitment);
                try {
                    SessionData.Service.SendSupplier.FindKeySteps(OperationTraitment, (RepDaemon)slot.ParentDaemon, SQLCon);
                }
                finally {
                    Paren.SqlPool.Delock(SQLCon);
                }
            }
            catch (Exception ex)
            {
                OperationTraitment.Logs.Error(new UEG_Exception(ex, ErrCodeErrors.ErrDaemonRepMsg201));
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BAD_FORMAT);
            }
            }

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
        }

        public override string GetQueryCmd()
        {
            return "publishrepmap";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // Unlike addjob, askjob, chkjobs and retrjob, this command does not check isolation.
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR<0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            return null;
        }
    }
}
