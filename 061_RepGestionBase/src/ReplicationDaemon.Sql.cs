using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
    public partial class ReplicationDaemon
    {
        /// <summary>
        /// Valeurs internes lues dans internaldatas, par nom.
        /// </summary>
        readonly ConcurrentDictionary<string, string> _InternalValues = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Pool des connexions à la base du service.
        /// </summary>
        public SqlConnectionsPool SqlPool { get; } = new SqlConnectionsPool();

        /// <summary>
        /// Caches du service, invalidés quand les tables dont ils dépendent changent.
        /// </summary>
        public ReplicationCaches Caches { get; } = new ReplicationCaches();

        /// <summary>
        /// Carte de réplication locale : les dernières opérations connues, par priorité et par NUR.
        /// </summary>
        public RepMap LocalReplicationMap { get; set; }

        /// <summary>
        /// Carte de réplication des anciennes opérations (catalogue gardé en valeur interne).
        /// </summary>
        public RepMap LocalOldOpsReplicationMap { get; set; }

        #region Valeurs internes

        /// <summary>
        /// (Re)lit toutes les valeurs internes de la base ; aucune tant que la table internaldatas
        /// n'existe pas.
        /// </summary>
        public async Task InitInternalValuesAsync(ContexteMetier ctx)
        {
            var values = new Dictionary<string, string>();
            DbConnection connection = ctx.SqlConnection;
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT count(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = 'internaldatas'";
                if (Convert.ToInt64(await command.ExecuteScalarAsync().ConfigureAwait(false)) > 0)
                {
                    command.CommandText = "SELECT data_name, data_value FROM internaldatas";
                    using (DbDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
                        while (await reader.ReadAsync().ConfigureAwait(false))
                            values[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            _InternalValues.Clear();
            foreach (var value in values)
                _InternalValues[value.Key] = value.Value;
        }

        /// <summary>
        /// Valeur interne gardée en mémoire ; defaultValue quand elle est absente ou NULL.
        /// </summary>
        public string GetInternalValue(InternalDataTypes type, string defaultValue = "")
        {
            return _InternalValues.TryGetValue(type.ToString(), out string value) && value != null ? value : defaultValue;
        }

        /// <summary>
        /// Ecrit une valeur interne dans la base (en la créant au besoin) et la garde en mémoire.
        /// </summary>
        public void SetInternalValue(ContexteMetier ctx, InternalDataTypes type, string value)
        {
            using (DbCommand command = ctx.SqlConnection.CreateCommand())
            {
                command.CommandText = "INSERT INTO internaldatas (data_name, data_value) VALUES (@name, @value) " +
                    "ON CONFLICT (data_name) DO UPDATE SET data_value = EXCLUDED.data_value";
                AddParameter(command, "name", type.ToString());
                AddParameter(command, "value", value);
                command.ExecuteNonQuery();
            }
            _InternalValues[type.ToString()] = value;
        }

        #endregion

        #region Opérations

        /// <summary>
        /// Oublie ce que le service garde des opérations de la base (cartes de réplication,
        /// valeurs internes) : elles sont relues à la connexion qui suit (une restauration a pu
        /// changer la base).
        /// </summary>
        public virtual void ResetCacheOperations(ProgressTraitment tt)
        {
            using (tt.Doing("Oubli des caches d'opérations"))
            {
                LocalReplicationMap = null;
                LocalOldOpsReplicationMap = null;
                _InternalValues.Clear();
            }
        }

        /// <summary>
        /// Plus grand ordre d'arrivée (oa) des opérations de cette priorité ; 0 s'il n'y en a pas.
        /// </summary>
        public virtual ulong GetMaxLOA(RepPriorities priority)
        {
            using (var tt = CreateTraitment(LoadResources.LString.From("Recherche du dernier ordre d'arrivée")))
            {
                DbConnection connection = SqlPool.GetConnection(tt);
                try
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT COALESCE(MAX(oa), 0) FROM operations WHERE priority = @priority";
                        AddParameter(command, "priority", (int)priority);
                        return Convert.ToUInt64(command.ExecuteScalar());
                    }
                }
                finally
                {
                    SqlPool.Delock(connection);
                }
            }
        }

        /// <summary>
        /// Garde dans operations une opération dont l'exécution a échoué, avec son erreur, marquée
        /// en erreur et à réimporter (RepostOperations la repasse).
        /// </summary>
        public void SaveOperationErr(ProgressTraitment tt, RepJob job, RepEnvironment environment, DbConnection sqlConnection, Exception error)
        {
            using (tt.Doing("Enregistrement de l'opération en erreur"))
            {
                // A local operation that failed has no number yet (given back at its rollback):
                // StoreError gives it one and writes its row, or updates the row it has.
                job.F |= OperationFlag._NeedsBDDImport;
                job.StoreError(tt, environment, sqlConnection, error);
            }
        }

        #endregion

        static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
