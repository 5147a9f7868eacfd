/*
 * Handles "COMMIT" on an SQL session. Validation keeps the raw packet text as the single argument
 * and requires a logged-in session with the SQLSession flag. Execution builds an environment for
 * the slot, takes a pooled connection and gives the text to Operation.CommitTransaction. The
 * result is returned as XML with ACK_CMD. Any failure after the connection is obtained is logged
 * and answered with WAR_DESC, carrying the error as XML.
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
    class CmdCommit : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "COMMIT";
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
            // The argument is filled before the logon check, so a rejected session still gets its
            // args set.
            if (!SessionData.bIsLoggued || !SessionData.SessionMode.HasFlag(TypeDeSession.SQLSession))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            RepGestionBase.RepEnvironment BaseData = Daemon.CreateEnvironment(slot);
            try
            {
                DbConnection Connection;
                // If no connection can be obtained, the method returns ERR_DATABASE before the
                // inner try, so Delock is only called on a connection that was actually taken.
                try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
                catch (Exception err)
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
                }
                try
                {
                    NoReturns returnPacket = Operation.CommitTransaction(OperationTraitment, BaseData, Connection, RepJob.OperationWay.DaemonInterposer, (string)args[0], slot);

                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, returnPacket.ToXml());
                }
                finally
                {
                    // The connection is released and the operation is counted with the packet
                    // length in finally, so failed commits are counted too.
                    Daemon.SqlPool.Delock(Connection);
                    Daemon.RepStats.NbOpReceivedFromTA.Collect(1, ReceivedPacket.Data.Length);
                }
            }
            catch (Exception err)
            {
                // Reached after the inner finally has already released the connection. The error
                // is reported as WAR_DESC with its XML, not as an error code.
                RepError e = new RepError(err);

                OperationTraitment.Logs.Error(new logger.UEG_Exception(err, RepAnomalies.ReplicateurCivilDefault, "TA"));
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.WAR_DESC, e.ToXml());
            }
        }
    }
}
