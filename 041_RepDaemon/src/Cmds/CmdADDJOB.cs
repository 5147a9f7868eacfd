/*
 * Handles the addjob command, by which a child replication service pushes one job to this daemon.
 * ValidateQuery refuses the request while the daemon is isolated, or when the session lacks the
 * ManageRepOp capability or a known remote NUR. ExecuteQuery deserializes the XML job and applies
 * it through Operation on a pooled SQL connection. It then acknowledges the job to the session's
 * SendSupplier and answers with a status code that separates success, already applied, failed and
 * retry later. Once the connection has been obtained, a finally block hands it back and collects
 * receive statistics, whichever way the job ends.
 */
using System;
using System.Data;
using System.Data.Common;
using logger;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    internal class CmdADDJOB : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var rep = (RepDaemon)slot.ParentDaemon;
            RepEnvironment repEnv = rep.CreateEnvironment(slot);

            // The arrival time is taken before any work, so the replication charge computed in the
            // finally block covers deserialization, waiting for a connection and applying the job.
            var dtarrivage = DateTime.UtcNow;
            SessionData.Service.OpInStats.Collect(1);

            RepJob jobTraite;
            try {
                // A packet that fails to deserialize is answered BAD_FORMAT before any connection
                // is taken, so nothing has to be released.
                jobTraite = RepJob.LoadFromXMLWithError(ReceivedPacket.Data);
            } catch (Exception loadEx) {
                OperationTraitment.Logs.Error(loadEx, "Impossible de désérialiser l'opération présentée... mauvais format ?");
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.BAD_FORMAT);
            }

            using (OperationTraitment.Doing("Réception opération du NUR {0} : {1}", SessionData.Service.RemoteNUR, jobTraite.ToString())) {

                DbConnection SqlConnection;
                try {
                    SqlConnection = rep.SqlPool.GetConnection(OperationTraitment, -1);
                } catch {
                    // SQL overloaded. We let the Job to the caller, and returns an error code.
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);
                }

                var jobAlreadyExisted = false;
                try
                {
                    try {
                        var op = new Operation(jobTraite);
                        op.TraitementOperation(OperationTraitment, repEnv, SqlConnection, RepJob.OperationWay.Received);
                        // DejaTraitee marks a job that had already been applied; it selects the
                        // OP_ALREADY_EXIST reply and skips the charge accounting below.
                        jobAlreadyExisted = op.DejaTraitee;
                    }
                    catch (Exception ex)
                    {
                        // Overload errors get STILL_REPLICATING and record nothing. Other errors
                        // are logged; if the connection is still open, the job is stored as failed
                        // and answered JOB_EXECUTION_FAILED with its OA.
                        if (!rep.SqlPool.IsSGBDMOverloaded(ex)) {
                            OperationTraitment.Logs.Error(new UEG_Exception(ex, ErrCodeErrors.ErrDaemonRepMsg202, SessionData.Service.RemoteNUR));

                            // Mise en échec du travail
                            if ((SqlConnection.State & ConnectionState.Open) != ConnectionState.Open)
                                // On ne salope pas une nouvelle connexion en y rejouant des requêtes
                                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);

                            rep.SaveOperationErr(OperationTraitment, jobTraite, repEnv, SqlConnection, ex);
                            return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.JOB_EXECUTION_FAILED, jobTraite.OA.ToString());
                        } else {
                            OperationTraitment.Logs.Error(new UEG_Exception(ex, ErrCodeErrors.ErrDaemonRepMsg202, SessionData.Service.RemoteNUR));
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.STILL_REPLICATING);
                        }
                    }

                    var jobid = new PriorityOPID(jobTraite.Priority, jobTraite.Id);

                    // Only reached without an exception, so Done is called both for newly applied
                    // jobs and for jobs that already existed.
                    SessionData.Service.SendSupplier.Done(OperationTraitment, jobid);
                }
                finally {
                    rep.SqlPool.Delock(SqlConnection);

                    // This runs in finally, so it also counts failed jobs, and they add their
                    // elapsed time to the charge; only already-existing jobs skip it.
                    rep.RepStats.NbOpReceivedFromChilds.Collect(1, jobTraite.InstructionSize);

                    if (!jobAlreadyExisted)
                        rep.RetainReplicationCharge(OperationTraitment, DateTime.UtcNow - dtarrivage);
                }

                // Instead of plain OK, an existing job is answered with this daemon's
                // LocalReplicationMap serialized by SaveToString.
                if (jobAlreadyExisted)
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OP_ALREADY_EXIST, rep.LocalReplicationMap.SaveToString());
            }
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
        }

        public override string GetQueryCmd()
        {
            return "addjob";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // On ne peut pas traiter de requêtes venant d'un enfant alors qu'on est isolé
            if (((RepDaemon)slot.ParentDaemon).IsIsolated)  
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ISOLATED);

            // SessionMode must contain every bit of ManageRepOp. Isolation is tested first, so an
            // isolated daemon answers ISOLATED even to an unidentified peer.
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR<0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            return null;
        }
    }
}
