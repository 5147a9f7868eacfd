using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using IOLicence;
using LoadResources;
using logger;
using RepClient.Api;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Contexte du travail métier : a traitment (progress, logs, cancellation), an environment
    /// (the service and the user), and a connection to the base, taken from the pool on first
    /// use when none is given and given back when the context is disposed. It reads the base and
    /// sends instructions to the replicator, which applies them at once as operations; inside a
    /// transaction of the context they are all undone by RollBack.
    /// </summary>
    public class ContexteMetier : IContexteMetier, IDisposable
    {
        /// <summary>
        /// Ce qu'a rendu la réplication pour une transaction validée
        /// </summary>
        public class ContextEventCommitArgs : EventArgs
        {
            public readonly NoReturns NoReturns;

            public ContextEventCommitArgs(NoReturns NoReturns)
            {
                this.NoReturns = NoReturns ?? new NoReturns();
            }
        }

        /// <summary>
        /// Transaction du contexte, shared by the objects saved in it: they keep their data in
        /// DonneesTransaction and are told when it is committed.
        /// </summary>
        public class ContexteTransaction
        {
            /// <summary>
            /// Données que les objets sauvegardés partagent
            /// </summary>
            public readonly List<object> DonneesTransaction = new List<object>();

            /// <summary>
            /// Appelé à la validation, avec ce que la réplication a rendu
            /// </summary>
            public event EventHandler<ContextEventCommitArgs> EvReloadTClasseTable;

            /// <summary>
            /// Appelé quand la transaction est close
            /// </summary>
            public event EventHandler<ContextEventCommitArgs> EvCloture;

            /// <summary>
            /// True when the objects reload what the replication gave at the commit
            /// </summary>
            public bool Reload { get; internal set; } = true;

            public void OnEvReload(ContextEventCommitArgs Args)
            {
                EvReloadTClasseTable?.Invoke(this, Args);
            }

            public void OnEvCloture(ContextEventCommitArgs Args)
            {
                EvCloture?.Invoke(this, Args);
            }
        }

        private DbConnection _SqlConnection;
        private bool _OwnConnection;
        private ConnectionTransaction _Transaction;
        private int _TransactionDepth;
        private ContexteTransaction _ContexteTransaction;
        private NoReturns _TransactionReturns;
        private readonly Dictionary<long, string> _Magics = new Dictionary<long, string>();
        private readonly HashSet<string> _Sent = new HashSet<string>();

        public ContexteMetier(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, DbConnection SqlConnection = null)
        {
            this.ProgressTraitment = ProgressTraitment ?? new ProgressTraitment();
            this.RepEnvironment = RepEnvironment ?? new RepEnvironment(null);
            _SqlConnection = SqlConnection;
        }

        /// <summary>
        /// Contexte au nom d'un profil ; null for the service itself.
        /// </summary>
        public ContexteMetier(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, DbConnection SqlConnection, string NoProfil)
            : this(ProgressTraitment, RepEnvironment, SqlConnection)
        {
            if (NoProfil != null)
                this.RepEnvironment.NoProfil = NoProfil;
        }

        #region Environnement

        public ProgressTraitment ProgressTraitment { get; private set; }

        public RepEnvironment RepEnvironment { get; private set; }

        public ReplicationDaemon Daemon
        {
            get { return RepEnvironment.Daemon; }
        }

        public ULog Logs
        {
            get { return ProgressTraitment.Logs; }
        }

        public long NUR
        {
            get { return RepEnvironment.NUR; }
        }

        public string NoReplicateur
        {
            get { return RepEnvironment.NoReplicateur; }
        }

        /// <summary>
        /// Magasin de l'utilisateur
        /// </summary>
        public string RepNoMagasin
        {
            get { return RepEnvironment.NoMagasin; }
        }

        public string NoProfil
        {
            get { return RepEnvironment.NoProfil; }
        }

        public IParamsValues UserParams
        {
            get { return RepEnvironment.UserParams; }
        }

        public Rights Rights
        {
            get { return RepEnvironment.Rights; }
        }

        public IOLicence.IOLicence IOLicence
        {
            get { return RepEnvironment.Licence; }
        }

        public bool IsTLR
        {
            get { return RepEnvironment.IsTLR; }
        }

        /// <summary>
        /// Filtre des données visibles du profil du contexte, à partir du filtre XML donné (null :
        /// aucun).
        /// </summary>
        public Filters.UserFilterComponent CreateFilter(string XmlFilter = null)
        {
            return XmlFilter == null
                ? new Filters.UserFilterComponent(Pool, UserParams)
                : new Filters.UserFilterComponent(Pool, UserParams, XmlFilter);
        }

        /// <summary>
        /// Caches du service (ceux que les objets métier y inscrivent) ; null sans service.
        /// </summary>
        public ReplicationCaches CacheStore
        {
            get { return Daemon?.Caches; }
        }

        public SqlConnectionsPool Pool
        {
            get { return RepEnvironment.Pool; }
        }

        public bool TestingMode
        {
            get { return Daemon != null && Daemon.TestingMode; }
        }

        public ParamsSet ParamsSet
        {
            get { return Daemon?.ParamsSet; }
        }

        /// <summary>
        /// Clients des API des autres services
        /// </summary>
        public ApiClientsManager APIs
        {
            get { return Daemon?.GetApiManager(); }
        }

        /// <summary>
        /// Nombre d'éléments à traiter de l'étape en cours
        /// </summary>
        public long Compteur { get; set; }

        /// <summary>
        /// Nom d'un nouveau fichier temporaire du service
        /// </summary>
        public string GetTempFilename()
        {
            return Daemon != null ? Daemon.GetNewTmpFilename() : System.IO.Path.GetTempFileName();
        }

        /// <summary>
        /// Autre contexte, du même environnement, avec sa propre connexion
        /// </summary>
        public ContexteMetier GetNewConnexion()
        {
            return new ContexteMetier(ProgressTraitment, RepEnvironment);
        }

        #endregion

        #region Journal

        public ProgressTraitment.DoLogToken Doing(string LogInformation, params object[] Args)
        {
            return ProgressTraitment.Doing(LogInformation, Args);
        }

        public ProgressTraitment.DoLogToken Doing(LString LogInformation)
        {
            return ProgressTraitment.Doing(LogInformation);
        }

        public ProgressTraitment.DoLogToken LogDoing(string LogInformation, params object[] Args)
        {
            return ProgressTraitment.LogDoing(LogInformation, Args);
        }

        public ProgressTraitment.LogSwitch UseLog(string LogName = null, bool? SendLog = null, bool ChangeCtx = false, bool ChangeProcess = false, bool Permanent = false, string LogTxt = null, params object[] Args)
        {
            return ProgressTraitment.UseLog(LogName, SendLog, ChangeCtx, ChangeProcess, Permanent, LogTxt, Args);
        }

        public ProgressTraitment.LogSwitch UseLog(ULog Log, bool Permanent = false)
        {
            return ProgressTraitment.UseLog(Log, Permanent);
        }

        public void AddLogWarning(Exception Error)
        {
            Logs?.Warning(Error);
        }

        public void AddLogWarning(string Message)
        {
            Logs?.Warning(Message);
        }

        #endregion

        #region Connexion

        /// <summary>
        /// Connexion du contexte ; taken from the pool on first use when none was given
        /// </summary>
        public DbConnection SqlConnection
        {
            get
            {
                AssureSqlConnection();
                return _SqlConnection;
            }
        }

        public void AssureSqlConnection()
        {
            if (_SqlConnection != null)
                return;
            if (Pool == null)
                throw new LException("Aucune connexion à la base pour ce contexte");
            _SqlConnection = Pool.GetConnection(ProgressTraitment);
            _OwnConnection = true;
        }

        public async Task<DbConnection> GetDbConnectionAsync()
        {
            if (_SqlConnection == null)
            {
                if (Pool == null)
                    throw new LException("Aucune connexion à la base pour ce contexte");
                _SqlConnection = await Pool.GetConnectionAsync(ProgressTraitment).ConfigureAwait(false);
                _OwnConnection = true;
            }
            return _SqlConnection;
        }

        #endregion

        #region Lectures et requêtes

        private DbCommand Command(string Sql, object[] Args)
        {
            var text = new SqlText();
            text.Append(Args != null && Args.Length > 0 ? text.Format(Sql, Args) : Sql);
            return text.CreateCommand(SqlConnection);
        }

        private T Run<T>(string Sql, object[] Args, Func<DbCommand, T> Action)
        {
            ProgressTraitment.CancelCheck();
            using (DbCommand command = Command(Sql, Args))
            using (ProgressTraitment.CancellationToken.Register(command.Cancel))
            {
                try
                {
                    return Action(command);
                }
                catch (DbException ex)
                {
                    ProgressTraitment.CancelCheck();
                    throw new LException(ex, "Erreur de requête «{0}»", Sql);
                }
            }
        }

        private async Task<T> RunAsync<T>(string Sql, object[] Args, Func<DbCommand, Task<T>> Action)
        {
            ProgressTraitment.CancelCheck();
            await GetDbConnectionAsync().ConfigureAwait(false);
            using (DbCommand command = Command(Sql, Args))
            {
                try
                {
                    return await Action(command).ConfigureAwait(false);
                }
                catch (DbException ex)
                {
                    ProgressTraitment.CancelCheck();
                    throw new LException(ex, "Erreur de requête «{0}»", Sql);
                }
            }
        }

        /// <summary>
        /// Valeur d'une colonne convertie en T ; default(T) for NULL. Text as SQLDataReader gives it.
        /// </summary>
        private static T ConvertTo<T>(object Value)
        {
            if (Value == null || Value is DBNull)
                return default(T);
            if (Value is T)
                return (T)Value;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
                return (T)(object)Field.ToSqlText(Value);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, Convert.ToInt64(Value, CultureInfo.InvariantCulture));
            if (type == typeof(ulong))
                return (T)(object)unchecked((ulong)Convert.ToInt64(Value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Première valeur de la requête ; null for NULL or no row. A smallint comes as an int.
        /// </summary>
        public object SQLReader(string Sql)
        {
            return Run(Sql, null, command =>
            {
                object value = command.ExecuteScalar();
                if (value is DBNull)
                    return null;
                if (value is short)
                    return (int)(short)value;
                return value;
            });
        }

        /// <summary>
        /// Appelle Row pour chaque ligne, le lecteur placé sur elle. The rows are read first, so
        /// that Row can read or write on the context (its connection is free by then).
        /// </summary>
        public void SQLReader(string Sql, Action<SQLReaderResult> Row)
        {
            SQLBufferedReader rows = Run(Sql, null, command =>
            {
                using (DbDataReader reader = command.ExecuteReader())
                    return SQLBufferedReader.Load(reader);
            });
            var result = new SQLReaderResult(new SQLDataReader(rows), null);
            while (rows.Read())
            {
                ProgressTraitment.CancelCheck();
                Row(result);
            }
        }

        /// <summary>
        /// Lecture par un SQLDirectReader : the handler reads the rows itself.
        /// </summary>
        public void SQLReader(string Sql, SQLDirectReader.DataTraitmentEventHandler Traitment)
        {
            new SQLDirectReader(SqlConnection, Sql) { QueryTimeOut = 0 }.OnData(Traitment).Execute(ProgressTraitment);
        }

        /// <summary>
        /// Lecture ligne par ligne, avec des réglages de l'optimiseur de la base le temps de la
        /// requête.
        /// </summary>
        public void SQLReader(string Sql, int Geqo_threshold, int Join_collapse_limit, int From_collapse_limit, Action<SQLReaderResult> Row)
        {
            if (Pool == null)
            {
                SQLReader(Sql, Row);
                return;
            }
            Pool.SetOptimisation(ProgressTraitment, SqlConnection, Geqo_threshold, Join_collapse_limit, From_collapse_limit);
            try
            {
                SQLReader(Sql, Row);
            }
            finally
            {
                Pool.RestaureOptimisation(ProgressTraitment, SqlConnection);
            }
        }

        /// <summary>
        /// Exécute une instruction SQL écrite telle quelle ; returns the rows changed.
        /// </summary>
        public int SQLExecute(string Sql)
        {
            return Run(Sql, null, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Exécute une instruction SQL dont {0}, {1}... sont les valeurs données, as parameters.
        /// </summary>
        public int SqlExecute(string Sql, params object[] Args)
        {
            return Run(Sql, Args, command => command.ExecuteNonQuery());
        }

        public Task<int> SqlExecuteAsync(string Sql, params object[] Args)
        {
            return RunAsync(Sql, Args, command => command.ExecuteNonQueryAsync(ProgressTraitment.CancellationToken));
        }

        /// <summary>
        /// Appelle Row pour chaque ligne ; {0}, {1}... in the query are the values given.
        /// </summary>
        public void SqlForEach(string Sql, Action<DbDataReader> Row, params object[] Args)
        {
            Run(Sql, Args, command =>
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    var wrapped = new SQLDataReader(reader);
                    while (reader.Read())
                    {
                        ProgressTraitment.CancelCheck();
                        Row(wrapped);
                    }
                }
                return 0;
            });
        }

        public Task SqlForEachAsync(string Sql, Action<DbDataReader> Row, params object[] Args)
        {
            return RunAsync(Sql, Args, async command =>
            {
                using (DbDataReader reader = await command.ExecuteReaderAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false))
                {
                    var wrapped = new SQLDataReader(reader);
                    while (await reader.ReadAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false))
                        Row(wrapped);
                }
                return 0;
            });
        }

        /// <summary>
        /// Première colonne de chaque ligne
        /// </summary>
        public List<T> SqlList<T>(string Sql, params object[] Args)
        {
            var result = new List<T>();
            SqlForEach(Sql, r => result.Add(ConvertTo<T>(r.GetValue(0))), Args);
            return result;
        }

        public async Task<List<T>> SqlListAsync<T>(string Sql, params object[] Args)
        {
            var result = new List<T>();
            await SqlForEachAsync(Sql, r => result.Add(ConvertTo<T>(r.GetValue(0))), Args).ConfigureAwait(false);
            return result;
        }

        public List<long> SqlQueryListInt64(string Sql)
        {
            return SqlList<long>(Sql);
        }

        /// <summary>
        /// Première colonne en clé, deuxième en valeur
        /// </summary>
        public Dictionary<K, V> SqlMap<K, V>(string Sql, params object[] Args)
        {
            var result = new Dictionary<K, V>();
            SqlForEach(Sql, r => result[ConvertTo<K>(r.GetValue(0))] = ConvertTo<V>(r.GetValue(1)), Args);
            return result;
        }

        /// <summary>
        /// Première valeur de la requête ; default(T) for NULL or no row. {0}, {1}... are the
        /// values given.
        /// </summary>
        public T SqlGet<T>(string Sql, params object[] Args)
        {
            return Run(Sql, Args, command => ConvertTo<T>(command.ExecuteScalar()));
        }

        public Task<T> SqlGetAsync<T>(string Sql, params object[] Args)
        {
            return RunAsync(Sql, Args, async command => ConvertTo<T>(await command.ExecuteScalarAsync(ProgressTraitment.CancellationToken).ConfigureAwait(false)));
        }

        public T SqlQueryScalar<T>(string Sql)
        {
            return SqlGet<T>(Sql);
        }

        public T SqlValue<T>(string Sql, params object[] Args)
        {
            return SqlGet<T>(Sql, Args);
        }

        /// <summary>
        /// True when the table (or view) exists in the base.
        /// </summary>
        public bool SqlTableExists(string Table)
        {
            return SqlGet<bool>("SELECT EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = {0})", (Table ?? "").ToLowerInvariant());
        }

        #endregion

        #region Réplication

        /// <summary>
        /// Envoie une instruction au réplicateur (one operation).
        /// </summary>
        public NoReturns SendToReplicateur(Instruction Instruction, RepPriorities Priority = RepPriorities.Normal, JobTypes JobType = JobTypes.Default, string[] NoMagasins = null, bool Differee = false, bool allowRedundancy = true)
        {
            return SendToReplicateur(new Instructions { Instruction }, Priority, JobType, NoMagasins, Differee, allowRedundancy);
        }

        /// <summary>
        /// Envoie des instructions au réplicateur, as one operation: applied at once, or kept for
        /// later when Differee. Without allowRedundancy, instructions already sent the same way
        /// by this context are not sent again.
        /// </summary>
        public NoReturns SendToReplicateur(IEnumerable<Instruction> Instructions, RepPriorities Priority = RepPriorities.Normal, JobTypes JobType = JobTypes.Default, string[] NoMagasins = null, bool Differee = false, bool allowRedundancy = true)
        {
            var job = new RepJob(Instructions) { Priority = Priority, JobType = JobType, Magasins = NoMagasins };
            if (job.Instructions.Count == 0)
                return new NoReturns();
            if (!allowRedundancy && !_Sent.Add(job.RInsts))
                return new NoReturns();
            return SendToReplicateur(job, Differee);
        }

        /// <summary>
        /// Envoie des instructions par opérations d'au plus TailleBlock instructions.
        /// </summary>
        public NoReturns SendToReplicateur(int TailleBlock, IEnumerable<Instruction> Instructions, RepPriorities Priority = RepPriorities.Normal, JobTypes JobType = JobTypes.Default, string[] NoMagasins = null, bool Differee = false)
        {
            var result = new NoReturns();
            var block = new Instructions();
            foreach (Instruction instruction in Instructions)
            {
                block.Add(instruction);
                if (TailleBlock > 0 && block.Count >= TailleBlock)
                {
                    result.Add(SendToReplicateur(block, Priority, JobType, NoMagasins, Differee));
                    block = new Instructions();
                }
            }
            if (block.Count > 0)
                result.Add(SendToReplicateur(block, Priority, JobType, NoMagasins, Differee));
            return result;
        }

        /// <summary>
        /// Envoie une opération déjà faite.
        /// </summary>
        public NoReturns SendToReplicateur(RepJob Job)
        {
            return SendToReplicateur(Job, false);
        }

        private NoReturns SendToReplicateur(RepJob Job, bool Differee)
        {
            if (Differee)
            {
                Job.StoreForLater(ProgressTraitment, RepEnvironment, SqlConnection);
                Daemon?.OnNewDelayedOperations();
                return new NoReturns();
            }
            return Apply(new Operation(Job));
        }

        /// <summary>
        /// Applique l'opération sur la connexion du contexte, avec les numéros magiques déjà
        /// donnés dans le contexte.
        /// </summary>
        internal NoReturns Apply(Operation Operation)
        {
            Operation.Magics = _Magics;
            NoReturns result = Operation.TraitementOperation(ProgressTraitment, RepEnvironment, SqlConnection, RepJob.OperationWay.Local);
            _TransactionReturns?.Add(result);
            return result;
        }

        #endregion

        #region Transactions

        /// <summary>
        /// True inside a transaction of the context
        /// </summary>
        public bool IsTransaction
        {
            get { return _TransactionDepth > 0; }
        }

        /// <summary>
        /// Ouvre une transaction, or enters the one already open: what is sent until the last
        /// Commit is undone together by RollBack. On a connection already in a transaction, it is
        /// a savepoint of that one.
        /// </summary>
        public ContexteTransaction Transaction(bool Reload = true)
        {
            if (_TransactionDepth == 0)
            {
                _Transaction = ConnectionTransaction.Begin(SqlConnection);
                _ContexteTransaction = new ContexteTransaction { Reload = Reload };
                _TransactionReturns = new NoReturns();
            }
            _TransactionDepth++;
            return _ContexteTransaction;
        }

        /// <summary>
        /// Valide la transaction quand c'est la dernière ouverte : the base commits, then the
        /// objects of the transaction are told what the replication gave.
        /// </summary>
        public void Commit()
        {
            if (_TransactionDepth == 0)
                throw new LException("Aucune transaction ouverte");
            if (--_TransactionDepth > 0)
                return;
            ContexteTransaction transaction = _ContexteTransaction;
            var args = new ContextEventCommitArgs(_TransactionReturns);
            try
            {
                _Transaction.Commit();
            }
            finally
            {
                _Transaction.Dispose();
                _Transaction = null;
                _ContexteTransaction = null;
                _TransactionReturns = null;
            }
            transaction.OnEvReload(args);
            transaction.OnEvCloture(args);
        }

        /// <summary>
        /// Annule toute la transaction, whatever its depth.
        /// </summary>
        public void RollBack()
        {
            if (_TransactionDepth == 0)
                return;
            _TransactionDepth = 0;
            try
            {
                _Transaction.Rollback();
            }
            finally
            {
                _Transaction.Dispose();
                _Transaction = null;
                _ContexteTransaction = null;
                _TransactionReturns = null;
                _Magics.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Annule une transaction restée ouverte et rend la connexion prise au pool.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                RollBack();
            }
            finally
            {
                if (_OwnConnection && _SqlConnection != null)
                {
                    Pool?.Delock(_SqlConnection);
                    _SqlConnection = null;
                    _OwnConnection = false;
                }
            }
        }
    }
}
