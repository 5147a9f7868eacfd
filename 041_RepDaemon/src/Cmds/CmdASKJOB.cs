/*
 * Answers the askjob command, with which a child asks which replication job to fetch next. The
 * request carries a vector value and, optionally, the id of a job the child has finished; that id
 * is acknowledged through the session's SendSupplier before the next cache item is peeked.
 * SendSupplier needs the RemoteMap set by publishrepmap, and the peek runs while holding the
 * daemon's dispatch blocker, which a finally block releases. The reply holds the cache item's
 * text, or empty data when nothing is to be sent or the job is canceled; any exception becomes
 * SERV_BROKEN.
 */
using System;
using LoadResources;
using logger;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepDaemon.Threads;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    internal class CmdASKJOB : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var paren = (RepDaemon)slot.ParentDaemon;

            using (ProgressTraitment.DoLogToken hint = OperationTraitment.Doing("Demande position travail")) {

                try
                {
                    hint.SetProgress("Détermination du travail à envoyer");

                    if (SessionData.Service.SendSupplier.RemoteMap == null)
                        throw new Exception(LoadPack.Translate("Le service distant n'a pas transmis la cartographie de sa réplication !"));

                    // The data is split into at most two parts: the vector, optionally followed by
                    // a PriorityOPID string of a finished job.
                    string[] cacheparams = ReceivedPacket.Data.Split(QueryStdSep, 2);

                    if(cacheparams.Length > 1)
                    {
                        PriorityOPID doneitem = new PriorityOPID(cacheparams[1]);
                        SessionData.Service.SendSupplier.Done(OperationTraitment, doneitem);
                    }

                    // A non-numeric vector throws here and ends in the SERV_BROKEN reply.
                    Int32 RequestVector = Convert.ToInt32(cacheparams[0]);

                    var SendSlot = paren.GetDispatchBlocker();

                    hint.SetProgress("Attente d'un emplacement d'envoi disponible");
                    // The blocker is shared with chkjobs and retrjob; once the wait returns, every
                    // path releases it in the inner finally.
                    OperationTraitment.CancelableWaitOne(SendSlot);

                    try {
                        hint.SetProgress("Lecture cache");
                        Threads.RepUtils.RepJobsSenderCacheItem AskedOperation = SessionData.Service.SendSupplier.Peek(OperationTraitment, paren, true, RequestVector);

                        hint.SetProgress("Envoi");
                        // Only a positive OpId with a non-negative Size counts as a job to offer.
                        // The base is read so that a job flagged Canceled gets the same empty
                        // reply as an empty queue; a job not found in the base (null) is still
                        // offered.
                        if (AskedOperation.OpId > 0 && AskedOperation.Size >= 0) {
                            var sqlcon = ((RepDaemon)slot.ParentDaemon).SqlPool.GetConnection(OperationTraitment);
                            try {
                                RepGestionBase.Replication.RepJob rj = RepJob.LoadFromBase(OperationTraitment, sqlcon, AskedOperation.OpId);
                                if (rj!=null && (rj.F & RepJob.JobFlag.Canceled) == RepJob.JobFlag.Canceled) {
                                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, "");  // On le dit on le dit 
                                }
                            } finally {
                                paren.SqlPool.Delock(sqlcon);
                            }

                            VNWPacket resp = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, AskedOperation.ToString());
                            // This reply is marked VNWCrypting.Anonymous, whereas retrjob sends
                            // the full job encrypted with its RS setting.
                            resp.SetEncryption(VNWCrypting.Anonymous);
                            return resp;
                        }
                    }
                    finally {
                        SendSlot.Release();
                    }


                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, "");
                }
                catch (Exception ex)
                {
                    OperationTraitment.Logs.Error(new UEG_Exception(ex, ErrCodeErrors.ErrDaemonRepMsg201));
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.SERV_BROKEN, LoadPack.Translate(slot.SlotCulture, "Erreur pendant le traitement de la queue de travaux"));
                }
            }
        }
        public override string GetQueryCmd()
        {
            return "askjob";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // Authentication is tested before isolation here, so an unidentified peer gets
            // UNAUTHORIZED even when the daemon is isolated.
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR < 0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            if (((RepDaemon)slot.ParentDaemon).IsIsolated)  // Mode isolé
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ISOLATED);

            return null;
        }
    }
}
