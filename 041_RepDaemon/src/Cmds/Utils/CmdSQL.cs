/*
 * Handles the SQL command. ValidateQuery admits only a logged-in session that has the SQLSession
 * flag and a non-blank statement. ExecuteQuery wraps that statement in an Operation and runs it on
 * a pooled connection. It answers ACK_CMD with the NoReturns XML, or WAR_DESC with a RepError on
 * any failure.
 */
using System;
using System.Data.Common;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Cmds.Utils
{
    /// <summary>
    /// A front-office write given as one SQL statement: Data is the statement. It is applied as
    /// an operation holding an InstSQL, so it is replicated as written, like a WRITEBASE job; the
    /// answer is the operation's NoReturns.
    /// </summary>
    class CmdSQL : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "SQL";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued || !SessionData.SessionMode.HasFlag(TypeDeSession.SQLSession))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);
            // Trim makes a statement of only spaces or line breaks count as empty.
            if (ReceivedPacket.Data.Trim() == "")
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);

            args = new object[] { ReceivedPacket.Data };
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            RepEnvironment BaseData = Daemon.CreateEnvironment(slot);

            DbConnection Connection;
            try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
            catch
            {
                // Unlike LIVEQUERY, a connection failure here is answered with ERR_DATABASE.
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
            }
            try
            {
                NoReturns rep;
                try
                {
                    rep = new Operation(new RepJob(new InstSQL((string)args[0]))).TraitementOperation(OperationTraitment, BaseData, Connection);
                }
                finally
                {
                    // Delock and the statistics sit in finally, so the connection is returned and
                    // the received length is counted even when the operation throws.
                    Daemon.SqlPool.Delock(Connection);
                    Daemon.RepStats.NbOpReceivedFromTA.Collect(1, ReceivedPacket.Data.Length);
                }
                // Reached only when the operation succeeded; a failure skips InvalidateQueue and
                // goes straight to the catch below.
                Daemon.InvalidateQueue();
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, rep.ToXml());
            }
            catch (Exception err)
            {
                // Every exception, including one raised in the finally block, is logged under the
                // "TA" tag and answered with a RepError.
                OperationTraitment.Logs.Error(new logger.UEG_Exception(err, RepAnomalies.ReplicateurCivilDefault, "TA"));
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.WAR_DESC, new RepError(err).ToXml());
            }
        }
    }
}
