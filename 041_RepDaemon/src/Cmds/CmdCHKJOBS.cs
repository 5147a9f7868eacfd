/*
 * Serves chkjobs, which lets a peer compare its operations with this daemon's database. The chk
 * form takes a space-separated list of PriorityOPID strings and returns the op ids missing from
 * the operations table, computed by GetNonExistentOpList. The list form streams, as a zipped
 * reply, every operation that has an instruction, optionally limited to the session's stores. Both
 * forms run while holding the daemon's dispatch blocker and one pooled SQL connection, and nested
 * finally blocks give these back in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    internal class CmdCHKJOBS : CmdGeneric
    {
        /// <summary>
        /// Ids are first filtered against LocalOldOpsReplicationMap, then looked up in batches in
        /// the operations table; the ids left unmatched are returned, batch by batch. An id whose
        /// high part is below its map entry is assumed present and never queried. Empty tokens from
        /// repeated spaces are skipped, and an id listed twice makes Dictionary.Add throw.
        /// </summary>
        public static List<ulong> GetNonExistentOpList(ProgressTraitment LoadTraitment, RepDaemon ParentDaemon, DbConnection SqlConnection, string ListOpId)
        {
            var res = new List<ulong>();

            var swapslist = new List<Dictionary<ulong, bool>>();

            Dictionary<ulong, bool> swaps = new Dictionary<ulong, bool>();

            var localmap = ParentDaemon.LocalOldOpsReplicationMap;
            foreach (var opid0 in ListOpId.Split(' ')) {
                if (opid0 == "") continue;

                var opid = new PriorityOPID(opid0);
                // The low 14 bits of OpId (0 to 16383) pick the map column for its priority, and
                // the remaining bits are compared with the stored value. For OpId 65541, the
                // column is 65541 & 0x3FFF = 5 and the high part is 65541 >> 14 = 4, so the id is
                // queried only if localmap[priority, 5] is 4 or less.
                if(opid.OpId >> 14 >= localmap[opid.Priority ,(int)(opid.OpId & 0x3FFF)]) { // check if operation is really equal or superior
                    swaps.Add(opid.OpId, true);
                    // A batch is closed once it exceeds 1000 entries, so each IN list holds at
                    // most 1001 ids.
                    if(swaps.Count > 1000) {
                        swapslist.Add(swaps);
                        swaps = new Dictionary<ulong, bool>();
                    }
                }
            }

            if(swaps.Count > 0) swapslist.Add(swaps);

            foreach (var slot in swapslist) {
                if (slot.Count > 0) {
                    // Every op_id the query returns is removed from the batch dictionary, so after
                    // Execute the remaining keys are the ids absent from the table.
                    var check = new SQLDirectReader(SqlConnection, "SELECT op_id FROM operations WHERE op_id IN (" + StringSQL.GenerationIN(slot.Keys)+")");
                    check.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            slot.Remove(Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0)));
                        }
                    };

                    check.Execute(LoadTraitment);

                    res.AddRange(slot.Keys);
                }
            }

            return res;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            var Paren = (RepDaemon)slot.ParentDaemon;

            Paren.CreateEnvironment(slot);

            using (ProgressTraitment.DoLogToken hint = OperationTraitment.Doing("Vérification de l'existence d'opérations")) {
                var SendSlot = Paren.GetDispatchBlocker();

                hint.SetProgress("Attente d'un emplacement d'envoi disponible");
                // The dispatch blocker is shared with askjob and retrjob, and the outer finally
                // releases it even when no connection can be obtained.
                OperationTraitment.CancelableWaitOne(SendSlot);

                try {
                    hint.SetProgress("");

                    DbConnection ThisSQLConnection;
                    try
                    {
                        ThisSQLConnection = Paren.SqlPool.GetConnection(OperationTraitment);
                    }
                    catch
                    {
                        // SQL overloaded. We let the Job to the caller, and returns an error code.
                        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);
                    }
                    try
                    {
                        // The first word selects the form; the rest of the data, if any, is the
                        // chk id list.
                        String[] request = ReceivedPacket.Data.Split(" ".ToCharArray(), 2);
                        switch (request[0])
                        {
                            case "chk":
                                {
                                    hint.SetProgress("Recherches opérations inexistantes");
                                    var build = new StringBuilder();
                                    // Each missing id is preceded by a space, e.g. ids 12 and 57
                                    // give " 12 57"; an empty string means every listed id exists
                                    // or was skipped by the map check.
                                    foreach (var item in GetNonExistentOpList(OperationTraitment, Paren, ThisSQLConnection, request[1])) {
                                        build.Append(" ");
                                        build.Append(item);
                                    }
                                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, build.ToString());
                                }
                            case "list":
                                {
                                    hint.SetProgress("Construction liste opérations");
                                    VNWPacket resp = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, "");
                                    resp.SetZipping(VNWZipping.Zipping);
                                    // The query runs inside the StreamWrite handler and writes
                                    // each row straight to the zipped output as a PriorityOPID
                                    // string followed by a space, ordered by priority and then oa,
                                    // so the list is never built in memory.
                                    resp.StreamWrite += (VNWPacket.StreamWriteEventArgs Args) =>
                                    {
                                        var filter = SessionData.Service.SendSupplier.RepPartArgs;
                                        var req0 = new System.Text.StringBuilder();
                                        // With a store filter, the query keeps rows whose
                                        // no_magasins is NULL as well as rows whose array shares
                                        // at least one value with SqlArrayMagasins, through the &&
                                        // overlap operator.
                                        if(filter != null && filter.Magasins!=null && filter.Magasins.Length>0) {
                                            req0.AppendFormat("SELECT op_id, priority FROM operations WHERE (instruction <> '' AND instruction IS NOT NULL) AND ((no_magasins IS NULL) OR no_magasins && {0}) ORDER BY priority, oa", filter.SqlArrayMagasins);
                                        } else {
                                            req0.Append("SELECT op_id, priority FROM operations WHERE (instruction <> '' AND instruction IS NOT NULL) ORDER BY priority, oa");
                                        }
                                        var req = new SQLDirectReader(ThisSQLConnection, req0.ToString());
                                        req.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                                        {
                                            byte[] sep = Encoding.UTF8.GetBytes(" ");
                                            while (SqlDataResult.DataReader.Read())
                                            {
                                                Args.OutputStream.Write(Encoding.UTF8.GetBytes((new PriorityOPID((RepCommon.Constantes.RepPriorities)SqlDataResult.DataReader.GetInt32(1), Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0)))).ToString()));
                                                Args.OutputStream.Write(sep);
                                            }
                                        };

                                        req.Execute(OperationTraitment);
                                    };

                                    // On envoi les données avant de fermer le reader sql
                                    slot.SendPacket(OperationTraitment, resp);

                                    // The reply has already gone through the slot, so the switch
                                    // exits and the method returns null; the connection the
                                    // handler reads is handed back only after SendPacket returns.
                                    break;
                                }
                            // An unknown form sends nothing from here and also returns null.
                            default:
                                break;
                        }
                    }
                    finally
                    {
                        Paren.SqlPool.Delock(ThisSQLConnection);
                    }
                } finally {
                    SendSlot.Release();
                }
            }

            return null;
        }

        public override string GetQueryCmd()
        {
            return "chkjobs";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // Isolation is tested before authentication.
            if (((RepDaemon)slot.ParentDaemon).IsIsolated)  // Mode isolé
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ISOLATED);

            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR<0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            return null;
        }
    }
}
