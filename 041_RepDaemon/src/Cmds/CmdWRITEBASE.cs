/*
 * Receives a RepJob serialized as XML. A job that carries a transaction name is added to that
 * transaction through Operation.AddOperation, and the result is returned at once without a pooled
 * connection. Otherwise a connection is taken: a Delayable job is stored for later and the daemon
 * is notified, while any other job is processed by an Operation. Its result is returned as XML
 * with ACK_CMD and the queue is invalidated. Deserialisation and AddOperation errors give
 * ERR_DESC; later errors give WAR_DESC.
 */
using RepDaemon;
using NetworkLayer;
using System;
using System.Data.Common;

using TemplateObjet;

using RepCommon;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionBase.Replication;

using NetworkLayer.Comm;

namespace RepDaemon.Cmds
{
    class CmdWRITEBASE : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "WRITEBASE";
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
            if (!SessionData.bIsLoggued || !SessionData.SessionMode.HasFlag(TypeDeSession.SQLSession))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            RepEnvironment BaseData = Daemon.CreateEnvironment(slot);

            VNWPacket returnPacket = null;
            try
            {
                RepJob j;
                NoReturns rep;
                try
                {
                    j = SerializableXml<RepJob>.LoadFromXML((string)args[0]);
                    // A null deserialisation result is turned into an exception so that the catch
                    // below answers ERR_DESC.
                    if (j == null)
                        throw new Exception(LoadResources.LoadPack.Translate("Impossible de désérialiser le travail !"));

                    // Any name other than the empty string sends the job into the named
                    // transaction instead of running it now.
                    if (j.NomDeTransation != "")
                        return VNWPacket.BuildResponse(ReceivedPacket,
                            (int)RepProtocol.ACK_CMD,
                            Operation.AddOperation(BaseData, j.NomDeTransation, (string)args[0]).ToXml());
                }
                catch (Exception err)
                {
                    // This catch also covers AddOperation, so its failures are answered with the
                    // error title as ERR_DESC rather than as WAR_DESC.
                    logger.UEG_Exception e;
                    OperationTraitment.Logs.Error(e = new logger.UEG_Exception(err, logger.UErrC.RepAnomalie));
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ERR_DESC, e.UError.Titre);
                }
                DbConnection Connection;
                try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
                catch (Exception err)
                {
                    // Returns before the inner try, so Delock only runs on an obtained connection.
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
                }
                try
                {
                    // A delayed job answers a plain ACK_CMD and does not invalidate the queue; the
                    // finally still releases the connection and counts the operation.
                    if (j.F.HasFlag(JobFlags.Delayable))
                    {
                        j.StoreForLater(OperationTraitment, BaseData, Connection);
                        Daemon.OnNewDelayedOperations();
                        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ACK_CMD);
                    }
                    //Cas normal
                    Operation Op = new Operation(j);
                    rep = Op.TraitementOperation(OperationTraitment, BaseData, Connection);
                }
                finally
                {
                    Daemon.SqlPool.Delock(Connection);
                    // Counted in finally, so delayed, processed and failed jobs are all recorded
                    // with the packet length.
                    Daemon.RepStats.NbOpReceivedFromTA.Collect(1, ReceivedPacket.Data.Length);
                }

                // Reached only on the normal path, where rep has been set by TraitementOperation.
                returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, rep.ToXml());
                ((RepDaemon)(slot.ParentDaemon)).InvalidateQueue();
            }
            catch (Exception err)
            {
                RepError e = new RepError(err);
                OperationTraitment.Logs.Error(new logger.UEG_Exception(err, RepAnomalies.ReplicateurCivilDefault, "TA"));
                // Failures from storing or processing the job, or from building the reply, are
                // logged and answered as WAR_DESC with the error XML.
                returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.WAR_DESC, e.ToXml());
            }
            return returnPacket;
        }
    }
}
