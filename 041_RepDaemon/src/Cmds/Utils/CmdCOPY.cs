using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using LoadResources;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using TemplateObjet;

namespace RepDaemon.Cmds.Utils
{
    /// <summary>
    /// Gives a child service rows of this service's base that the replication does not carry
    /// (attachment blocks...): Data is "&lt;table&gt; &lt;condition&gt;", the condition an SQL
    /// expression on the table. Each row goes as a data line, in JSON (row_to_json); the final line
    /// gives their number. The child side is CopyFromMaster.
    /// </summary>
    class CmdCOPY : CmdGeneric
    {
        /// <summary>
        /// The parent service cannot be asked now (no link, link lost, parent busy): the copy may
        /// be tried again later.
        /// </summary>
        public class NotAvailableException : Exception
        {
            public NotAvailableException(string message, Exception inner = null) : base(message, inner)
            {
            }
        }

        static readonly Regex _TableName = new Regex("^[a-z_][a-z0-9_]*$", RegexOptions.IgnoreCase);

        public override string GetQueryCmd()
        {
            return "COPY";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            // Only a child service logged in by REPLOGIN/REPPASS may read the base this way.
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR < 0)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            string[] parts = ReceivedPacket.Data.Split(QueryStdSep, 2);
            if (!_TableName.IsMatch(parts[0]))
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdParamSyntaxError);
            args = new object[] { parts[0], parts.Length > 1 && parts[1].Trim() != "" ? parts[1] : "true" };
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            string table = (string)args[0];

            DbConnection Connection;
            try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_TEMP_UNAVAILABLE);
            }
            int rows = 0;
            try
            {
                using (OperationTraitment.Doing("Copie de {0} pour le NUR {1}", table, SessionData.Service.RemoteNUR))
                using (DbCommand command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT row_to_json(" + table + ".*)::text FROM " + table + " WHERE " + (string)args[1];
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            OperationTraitment.CancelCheck();
                            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OkCompleted, reader.GetString(0)));
                            rows++;
                        }
                    }
                }
            }
            catch (DbException e)
            {
                OperationTraitment.Logs.Warning(e);
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.CmdInternalError, e.Message);
            }
            finally
            {
                Daemon.SqlPool.Delock(Connection);
            }
            return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OK, rows.ToString());
        }

        /// <summary>
        /// Copies from the parent service the rows of a table that meet the condition into this
        /// service's base, outside the replication. Throws NotAvailableException when the parent
        /// cannot be asked now, FileNotFoundException when it has no such row.
        /// </summary>
        /// <param name="ReplaceExisting">The local rows that meet the condition are deleted
        /// first.</param>
        public static void CopyFromMaster(ProgressTraitment CopyTraitment, RepDaemon Daemon, IDbConnection SqlConnection, string Table, string Condition, bool ReplaceExisting)
        {
            RepSynchro parent = Daemon.Synchronoton;
            if (parent == null || !parent.Connected)
                throw new NotAvailableException(LoadPack.Translate("Le service de réplication parent n'est pas connecté"));

            RepMessage answer = parent.Send(CopyTraitment, VNWPacket.BuildQuery("COPY", Table + " " + Condition));
            if (answer == null)
                throw new NotAvailableException(LoadPack.Translate("Le service de réplication parent n'a pas répondu"));
            switch (answer.AnswerCode)
            {
                case RepProtocol.OK:
                    break;
                case RepProtocol.SERV_TEMP_UNAVAILABLE:
                case RepProtocol.SERVICE_IS_STOPPING:
                    throw new NotAvailableException(answer.StrErr);
                default:
                    throw new Exception(LoadPack.StringFormat("Copie de {0} refusée par le service parent : {1}", Table, answer.ToString()));
            }
            if (answer.StringDatas.Count == 0)
                throw new FileNotFoundException(LoadPack.StringFormat("Aucune ligne de {0} ne répond à «{1}» sur le service parent", Table, Condition));

            using (CopyTraitment.Doing("Copie de {0} depuis le service parent", Table))
            using (IDbTransaction transaction = SqlConnection.BeginTransaction())
            {
                if (ReplaceExisting)
                    using (IDbCommand delete = SqlConnection.CreateCommand())
                    {
                        delete.Transaction = transaction;
                        delete.CommandText = "DELETE FROM " + Table + " WHERE " + Condition;
                        delete.ExecuteNonQuery();
                    }
                foreach (string row in answer.StringDatas)
                    using (IDbCommand insert = SqlConnection.CreateCommand())
                    {
                        insert.Transaction = transaction;
                        insert.CommandText = "INSERT INTO " + Table + " SELECT * FROM json_populate_record(NULL::" + Table + ", CAST(@row AS json))";
                        IDbDataParameter value = insert.CreateParameter();
                        value.ParameterName = "row";
                        value.Value = row;
                        insert.Parameters.Add(value);
                        insert.ExecuteNonQuery();
                    }
                transaction.Commit();
            }
        }
    }
}
