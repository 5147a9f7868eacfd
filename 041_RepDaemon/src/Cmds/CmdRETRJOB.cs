/*
 * Handles retrjob, which sends one complete replication job to a child; the request data is the
 * job's numeric op id. The job is read from the base on a pooled connection, and the connection is
 * handed back before sending. The XML is then sent directly on the slot with the job's own
 * encryption setting, all while holding the daemon's dispatch blocker. An unknown id gets an empty
 * OK reply, and an exception inside the try gets SERV_BROKEN.
 */
using System;
using LoadResources;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    internal class CmdRETRJOB : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var paren = (RepDaemon)slot.ParentDaemon;

            // The id is parsed before the logging scope and the try block, so a non-numeric id
            // does not produce the SERV_BROKEN reply below.
            UInt64 opId = Convert.ToUInt64(ReceivedPacket.Data);
            using (ProgressTraitment.DoLogToken dolog = OperationTraitment.Doing("Envoi du travail {0}", OpIdUtils.Format(opId))) {

                try
                {
                    var SendSlot = paren.GetDispatchBlocker();

                    dolog.SetProgress("Attente d'un emplacement d'envoi disponible");
                    OperationTraitment.CancelableWaitOne(SendSlot);

                    try {
                        dolog.SetProgress("");

                        RepJob ro;
                        var SQLCon = paren.SqlPool.GetConnection(OperationTraitment);
                        try {
                            ro = RepJob.LoadFromBase(OperationTraitment, SQLCon, opId);
                        } finally {
                            // The connection is released before the send, so it is not held during
                            // the network transfer.
                            paren.SqlPool.Delock(SQLCon);
                        }

                        if(ro != null) {
                            SessionData.Service.OpOutStats.Collect(1);

                            VNWPacket resp = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, ro.ToXml());
                            resp.SetEncryption(ro.RS);
                            using (OperationTraitment.Doing("Envoi de l'opération {0} ({1} ko.)", ro, resp.DataSize / 1024)) {
                                slot.SendPacket(OperationTraitment, resp);
                            }

                            // Outbound statistics are collected only for jobs actually sent; the
                            // method then returns null because the packet already went out through
                            // the slot.
                            paren.RepStats.NbOpPushedToChilds.Collect(1, resp.DataSize);

                            return null;
                        }
                    }
                    finally {
                        SendSlot.Release();
                    }

                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, "");
                }
                catch (Exception ex)
                {
                    OperationTraitment.Logs.Error(ex);
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.SERV_BROKEN, LoadPack.Translate(slot.SlotCulture, "Erreur pendant le traitement de la queue de travaux"));
                }
            }
        }
        public override string GetQueryCmd()
        {
            return "retrjob";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // Authentication is tested first, then isolation.
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR<0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            if (((RepDaemon)slot.ParentDaemon).IsIsolated)  // Mode isolé
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ISOLATED);

            return null;
        }
    }
}
