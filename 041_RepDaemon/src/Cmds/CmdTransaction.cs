/*
 * Opens a transaction for a logged-in SQL session. Validation splits the packet on spaces into the
 * arguments. Execution reads a boolean from the first word, up to any ':', and calls
 * Operation.BeginTransaction with it. The returned transaction name goes back as the ACK_CMD
 * payload, and the daemon queue is invalidated. A failure to begin is logged and answered with
 * WAR_DESC.
 */
using RepDaemon;
using NetworkLayer;
using System;
using System.Data.Common;

using TemplateObjet;

using RepCommon;
using RepClient.RepMessaging;
using RepGestionBase.Replication;
using NetworkLayer.Comm;
namespace RepDaemon.Cmds
{
    class CmdTransaction : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "TRANSACTION";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued || !SessionData.SessionMode.HasFlag(TypeDeSession.SQLSession))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);
            var sa = ReceivedPacket.Data.Split(' ');
            args = sa;
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            // Defaults to true when there are no arguments.
            bool useTransaction = true;

            if (args != null && args.Length > 0)
                useTransaction = Convert.ToBoolean(args[0].ToString().Split(':')[0]);

            VNWPacket returnPacket = null;
            try
            {
                string transactionName = Operation.BeginTransaction(Daemon.CreateEnvironment(slot), useTransaction);

                // The payload is the transaction name produced by BeginTransaction.
                returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, transactionName);
                ((RepDaemon)(slot.ParentDaemon)).InvalidateQueue();
            }
            catch (Exception err)
            {
                RepError e = new RepError(err);
                OperationTraitment.Logs.Error(new logger.UEG_Exception(err, RepAnomalies.ReplicateurCivilDefault, "TA"));

                returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.WAR_DESC, e.ToXml());
            }
            return returnPacket;
        }
    }

}
