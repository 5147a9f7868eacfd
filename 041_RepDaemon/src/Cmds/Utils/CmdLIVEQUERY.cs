/*
 * Serves the LIVEQUERY command in two calls. ValidateQuery checks the session and parses the
 * query, then hands the parsed LiveQuery to ExecuteQuery as args[0]. ExecuteQuery runs the query
 * on a pooled connection through Run, or through the RepSynchro link when this service is not the
 * master. Each failure maps to one protocol code: no login gives ERR_LOGON, a bad query gives
 * ERR_BAD_PARAMETERS, no connection or no link gives SERV_TEMP_UNAVAILABLE, and a database or link
 * error gives CmdInternalError.
 */
using System;
using System.Data.Common;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepGestionBase.Utilitaires;
using TemplateObjet;

namespace RepDaemon.Cmds.Utils
{
    /// <summary>
    /// Runs a LiveQuery (Data: its XML) on the base of the master service: here when this service
    /// is the master, else through the link to the parent (RepSynchro.LiveQuery). The results go
    /// as one data line (LiveResults XML) before the final line.
    /// </summary>
    class CmdLIVEQUERY : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "LIVEQUERY";
        }

        /// <summary>
        /// Returns null when the request is accepted and a ready error packet otherwise. args is
        /// set only in the accepted case, so ExecuteQuery can rely on args[0] being a LiveQuery.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            LiveQuery query = LiveQuery.LoadFromXML(ReceivedPacket.Data);
            // A failed parse and an Sql that is empty or only whitespace are both refused before
            // any connection is taken.
            if (query == null || string.IsNullOrWhiteSpace(query.Sql))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
            args = new object[] { query };
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            LiveQuery query = (LiveQuery)args[0];
            LiveQuery.LiveResults results;

            if (Daemon.Config.IsMasterRep)
            {
                DbConnection Connection;
                // A failure to get a connection, of any exception type, is reported as a temporary
                // unavailability, not as an internal error.
                try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
                catch
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);
                }
                try
                {
                    results = Run(OperationTraitment, Connection, query.Sql);
                }
                catch (DbException e)
                {
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.CmdInternalError, e.Message);
                }
                finally
                {
                    // Delock runs on every way out of the try, so the pooled connection goes back
                    // to the pool even when the query throws or is cancelled.
                    Daemon.SqlPool.Delock(Connection);
                }
            }
            else
            {
                RepSynchro parent = Daemon.Synchronoton;
                try
                {
                    // With no Synchronoton, the null-conditional call yields null and reaches the
                    // same unavailable answer as a link that returns null.
                    results = parent?.LiveQuery(OperationTraitment, query);
                }
                catch (CancelException)
                {
                    // Cancellation is rethrown so that it does not become a CmdInternalError
                    // packet like the other failures.
                    throw;
                }
                catch (Exception e)
                {
                    return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.CmdInternalError, e.Message);
                }
                // No link to the parent now.
                if (results == null)
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);
            }

            // The results are sent on the slot here rather than returned. For 3 rows the client
            // first receives the XML under OkCompleted, then the returned OK packet with "3".
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OkCompleted, results.ToXml()));
            return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, results.Rows.Count.ToString());
        }

        /// <summary>
        /// The query's rows, read in a read-only transaction that is then rolled back.
        /// </summary>
        static LiveQuery.LiveResults Run(ProgressTraitment tt, DbConnection Connection, string Sql)
        {
            var results = new LiveQuery.LiveResults();
            using (DbTransaction transaction = Connection.BeginTransaction())
            {
                using (DbCommand readOnly = Connection.CreateCommand())
                {
                    readOnly.Transaction = transaction;
                    readOnly.CommandText = "SET TRANSACTION READ ONLY";
                    readOnly.ExecuteNonQuery();
                }
                using (DbCommand command = Connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = Sql;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        // Column names are read before the first row, so a query that returns no
                        // rows still yields its column list.
                        for (int i = 0; i < reader.FieldCount; i++)
                            results.Columns.Add(reader.GetName(i));
                        while (reader.Read())
                        {
                            // Checked once per row, so a long read can be stopped between rows;
                            // the using blocks then dispose the reader and the transaction.
                            tt.CancelCheck();
                            var row = new string[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
                            results.Rows.Add(row);
                        }
                    }
                }
                transaction.Rollback();
            }
            return results;
        }
    }
}
