/*
 * Handles "ROLLBACK" on a logged-in SQL session. The raw packet text is the single argument and is
 * passed to Operation.RollBackTransaction. On success the method answers ACK_CMD and invalidates
 * the daemon queue. Any exception is logged and answered with WAR_DESC carrying the error XML.
 * Unlike commit, no pooled connection is taken.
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
    class CmdRollBack : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "ROLLBACK";
        }
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            try
            {
                args = new object[]
                    {
                        ReceivedPacket.Data
                    };
            }
            catch
            {
                args = null;
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
            }
            // The argument is filled before the session check, so args is set even when the logon
            // is refused.
            if (!SessionData.bIsLoggued || !SessionData.SessionMode.HasFlag(TypeDeSession.SQLSession))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {

            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            Daemon.CreateEnvironment(slot);
            VNWPacket returnPacket = null;
            try
            {
                Operation.RollBackTransaction((string)args[0]);

                // The success packet is built before InvalidateQueue. If that call throws, the
                // catch replaces the packet with WAR_DESC even though the rollback has already
                // run.
                returnPacket = GetResponsePacket(slot, ReceivedPacket, RepProtocol.ACK_CMD);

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
