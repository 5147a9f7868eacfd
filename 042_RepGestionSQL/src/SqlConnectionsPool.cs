/*
 * Keeps a pool of database connections for one server address and hands them out one caller at a
 * time. GetConnection loops under _PoolAccessSyncObj and asks _FindAvailableConnection for an idle
 * connection or a new one. It opens the connection through AssureConnectionIsOK, or waits on
 * _PoolChangedEvent and tries again until the time limit runs out. Callers must give every
 * connection back with Delock, which returns it to the idle stack, or closes it when it was opened
 * in emergency mode, and then wakes one waiter. ObtainExclusiveAccess and ReleaseExclusiveAccess
 * push and pop lock contexts that stop every other thread from getting connections. Other members
 * keep a cached table schema, planner settings for each connection and key/value rows of the
 * internaldatas table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LoadResources;
using logger;
using TemplateObjet;
using TemplateObjet.Progression;
using RepCommon;
using DataRow = System.Data.DataRow;
using NetworkLayer.Utilitaires;

namespace RepGestionSQL
{
    public class SqlConnectionsPool : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Age limit in minutes. CleanConnectionsQueue closes idle connections opened more than 60
        /// minutes ago. _FindAvailableConnection drops idle connections whose last event is older
        /// than that, and it runs the cleanup every ConnTTL / 2 = 30 minutes.
        /// </summary>
        private const int ConnTTL = 60; // en minutes
        /// <summary>
        /// Reused connections opened more than 5 seconds ago are probed with SELECT 99 before they
        /// are handed out. The same value is the probe's command timeout in seconds.
        /// </summary>
        private const int ConnCheckInterval = 5; // en secondes
        /// <summary>
        /// Starts at DateTimeOffset.MinValue, so the first _FindAvailableConnection call always
        /// runs CleanConnectionsQueue.
        /// </summary>
        private DateTimeOffset _NextTTLControl;

        /// <summary>
        /// Only CountQuery writes this, under _StatSyncObj, because ++ on a long is not atomic.
        /// </summary>
        private long _NbQueries = 0;

        private readonly object _StatSyncObj = new object();
        /// <summary>
        /// Set only during the first connection after CloseConnections (see _DoOriginalConnection).
        /// It is only parsed for Postgres, so it stays null for other base types or when the
        /// version text can't be read.
        /// </summary>
        public System.Version VersionSGBDM { get; private set; }

        /// <summary>
        /// Version du serveur de bases de données (0.0 avant la première connexion).
        /// </summary>
        public System.Version Version_Actuelle
        {
            get { return VersionSGBDM ?? new System.Version(0, 0); }
        }

        /// <summary>
        /// Version du serveur de bases de données que le logiciel conseille ; la version actuelle
        /// quand il n'en conseille pas.
        /// </summary>
        public System.Version Version_A_Avoir
        {
            get { return LoadResources.LoadPack.PostgreSQL_Conseillee ?? Version_Actuelle; }
        }

        /// <summary>
        /// Becomes true once the first-connection handling in AssureConnectionIsOK has finished, or
        /// a handler has cancelled it. CloseConnections sets it back to false.
        /// </summary>
        public bool Connected { get => _Connected; }
        private bool _Connected;

        public long NbQueries
        { get => _NbQueries; }

        public void CountQuery()
        {
            lock (_StatSyncObj)
                _NbQueries++;
        }


        /// <summary>
        /// Raised by AssureConnectionIsOK. PrepareOriginalSqlConnection and OriginalSqlConnection
        /// get the same args instance, so a flag set by the first handler is seen by the second.
        /// </summary>
        public delegate void OriginalSqlConnectionEventHandler(SqlConnectionsPool SqlPool, OriginalSqlConnectionEventArgs Args);
        /// <summary>
        /// Raised for each DbConnection that AssureConnectionIsOK opens, after any first-connection
        /// handling.
        /// </summary>
        public delegate void NewSqlConnectionEventHandler(ProgressTraitment tt, SqlConnectionsPool SqlPool, DbConnection NewConnection);

        /// <summary>
        /// Starts false, and only CloseConnections sets it to true, for example when DbURL changes.
        /// While it is true, each newly opened connection reads the server version, raises the two
        /// original-connection events and reloads the schema. It is cleared after a non-emergency
        /// connection finishes that work.
        /// </summary>
        private bool _DoOriginalConnection;
        public event OriginalSqlConnectionEventHandler OriginalSqlConnection;

        /// <summary>
        /// CancelConnection makes AssureConnectionIsOK throw a CancelException. EmergencyDone is
        /// copied into SqlConnection.Emergency, so Delock closes that connection instead of keeping
        /// it.
        /// </summary>
        public class OriginalSqlConnectionEventArgs
        {
            /// <summary>
            /// Objet trace 
            /// </summary>
            public ProgressTraitment ConnectionTraitment;
            /// <summary>
            /// Connexion SQL
            /// </summary>
            public DbConnection SqlConnection;
            /// <summary>
            /// Annule la connexion
            /// </summary>
            public bool CancelConnection;
            /// <summary>
            /// On doit solutionner l'urgence
            /// </summary>
            public bool EmergencyAccepted;
            /// <summary>
            /// L'urgence a été traitée
            /// </summary>
            public bool EmergencyDone;
        }

        public event OriginalSqlConnectionEventHandler PrepareOriginalSqlConnection;

        public event NewSqlConnectionEventHandler NewSqlConnection;

        /// <summary>
        /// Detached snapshot of one pooled connection, built for display by ConnectionsInfo. Its
        /// setters are private, so later changes in the pool do not show in it.
        /// </summary>
        [Description("Information sur une connexion SQL")]
        public class SqlConnectionInfo
        {
            [Description("Identifiant de la connexion")]
            public int Id { get; private set; }
            [Description("La connexion est actuellement utilisée")]
            public bool InUse { get; private set; }
            [Description("Nombre d'utilisations de la connexion")]
            public int UsageCount { get; private set; }
            [Description("Date du dernier évènement")]
            public DateTimeOffset LastEvent { get; private set; }
            [Description("ID du contexte initiateur")]
            public string InitiatorCtxId { get; private set; }
            [Description("Id du processus ayant demandé la connexion")]
            public ulong LastOwningProcessId { get; private set; }
            [Description("Titre du dernier traitement")]
            public string LastProcessTitle { get; private set; }

            public SqlConnectionInfo()
            { }

            internal SqlConnectionInfo(SqlConnection sql)
            {
                InUse = sql.InUse;
                LastEvent = sql.LastEvent;
                Id = sql.Id;
                InitiatorCtxId = sql.InitiatorCtxId;
                LastOwningProcessId = sql.LastOwningProcessId;
                // Removes the wait steps that GetConnection adds to the process title. For
                // example, "Import > Attente de connexion SQL" becomes "Import".
                LastProcessTitle = sql.LastProcessTitle.Replace(" > Attente connexion db", "").Replace(" > Attente de connexion SQL", "");
                UsageCount = sql.UsageCount;
            }
        }

        /// <summary>
        /// Retourne UN ensemble d'informations de chacune des connexions.
        /// </summary>
        public List<SqlConnectionInfo> ConnectionsInfo
        {
            get
            {
                // Locks on _ConnectionsList, the same object the pool uses for its add, remove and
                // close steps, so each snapshot matches one state of the pool.
                lock (_ConnectionsList)
                {
                    List<SqlConnectionInfo> ls = new List<SqlConnectionInfo>();
                    foreach (KeyValuePair<DbConnection, SqlConnection> conn in _ConnectionsList)
                        ls.Add(new SqlConnectionInfo(conn.Value));
                    return ls;
                }
            }
        }

        /// <summary>
        /// Pool-side wrapper of one DbConnection. It holds usage state for the pool and the planner
        /// settings that were read when the connection was opened.
        /// </summary>
        internal class SqlConnection
        {
            public readonly DbConnection DbConnection;
            public bool InUse;
            public int UsageCount;
            [Description("ID du contexte initiateur")]
            public string InitiatorCtxId = "?";
            [Description("Titre du dernier traitement")]
            public string LastProcessTitle = "?";
            [Description("Date de création de la connexion")]
            public DateTimeOffset OpenedAt;
            [Description("Date du dernier évènement")]
            public DateTimeOffset LastEvent;
            [Description("Id du processus ayant demandé la connexion")]
            public ulong LastOwningProcessId;
            /// <summary>
            /// Copied from OriginalSqlConnectionEventArgs.EmergencyDone. Delock closes emergency
            /// connections instead of pushing them back onto the idle stack.
            /// </summary>
            public bool Emergency;
            /// <summary>
            /// Time of the last SELECT 99 probe that returned 99.
            /// </summary>
            internal DateTimeOffset LastChecked;
            public readonly int Id;

            /// <summary>
            /// Starting values only. SauveOptimisation overwrites all three with the server's
            /// values as soon as AssureConnectionIsOK opens the connection.
            /// </summary>
            private int geqo_threshold = 12;
            private int join_collapse_limit = 8;
            private int from_collapse_limit = 8;

            /// <summary>
            /// Holds the probe text while _FindAvailableConnection runs SELECT 99 on this
            /// connection, and is reset to empty afterwards.
            /// </summary>
            public string SQLCommand = "";


            /// <summary>
            /// Static, so ids are unique across every pool instance in the process. Ids start at 1
            /// and are never reused.
            /// </summary>
            private static int MaxId = 0;
            private static readonly object NbUsedSyncObj = new object();

            public SqlConnection()
            {
                lock (NbUsedSyncObj)
                    Id = ++MaxId;
                LastEvent = DateTimeOffset.UtcNow;
            }

            /// <summary>
            /// OpenedAt is set only here. CleanConnectionsQueue uses it for the TTL, and
            /// _FindAvailableConnection uses it to decide whether to probe.
            /// </summary>
            public SqlConnection(DbConnection DbConnection)
                : this()
            {
                this.DbConnection = DbConnection;
                OpenedAt = DateTimeOffset.UtcNow;
            }

            public override string ToString()
            {
                return $"Connexion SQL n°{Id} : {DbConnection.ConnectionString}, InUse = {InUse} @ {InitiatorCtxId}";
            }

            /// <summary>
            /// Sauve les paramètres d'optimisation courants.
            /// </summary>
            /// <param name="tt"></param>
            internal void SauveOptimisation(ProgressTraitment tt)
            {
                // Reads the three PostgreSQL planner settings with SHOW, so RestaureOptimisation
                // can put them back after SetOptimisation changes them. Each SHOW is a separate
                // round trip.
                IDbCommand command = DbConnection.CreateCommand();
                command.CommandText = "SHOW geqo_threshold;";
                geqo_threshold = Convert.ToInt32(command.ExecuteScalar());
                command = DbConnection.CreateCommand();
                command.CommandText = "SHOW join_collapse_limit;";
                join_collapse_limit = Convert.ToInt32(command.ExecuteScalar());
                command = DbConnection.CreateCommand();
                command.CommandText = "SHOW from_collapse_limit;";
                from_collapse_limit = Convert.ToInt32(command.ExecuteScalar());
            }

            /// <summary>
            /// Uses session-level SET, so the values stay on this connection while it goes back and
            /// forth through the pool, until RestaureOptimisation or a reopen. The integers are
            /// written straight into the SQL text.
            /// </summary>
            public void SetOptimisation(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                DbCommand command = DbConnection.CreateCommand();
                command.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                command.ExecuteNonQuery();
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                command.ExecuteNonQuery();
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                command.ExecuteNonQuery();
            }

            /// <summary>
            /// Writes back the values that the last SauveOptimisation read, or the field defaults
            /// 12/8/8 if it never ran.
            /// </summary>
            public void RestaureOptimisation(ProgressTraitment tt)
            {
                DbCommand command = DbConnection.CreateCommand();
                command.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                command.ExecuteNonQuery();
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                command.ExecuteNonQuery();
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                command.ExecuteNonQuery();
            }

            /// <summary>
            /// Same statements as SetOptimisation, but it reads tt.CancellationToken, so tt must
            /// not be null here.
            /// </summary>
            public async Task SetOptimisationAsync(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                DbCommand command = DbConnection.CreateCommand();
                command.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);

                command = DbConnection.CreateCommand();
                command.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);

            }

            /// <summary>
            /// Needs a non-null tt for its CancellationToken, like SetOptimisationAsync.
            /// </summary>
            public async Task RestaureOptimisationAsync(ProgressTraitment tt)
            {
                DbCommand command = DbConnection.CreateCommand();
                command.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                command = DbConnection.CreateCommand();
                command.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                await command.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Idle connections, all of them also keys in _ConnectionsList (a ConcurrentDictionary
        /// keyed by the caller's DbConnection handle). As a stack it hands out the most recently
        /// returned connection first. Code here changes it only under lock(_ConnectionsList).
        /// </summary>
        private readonly Stack<SqlConnection> _ConnectionsAvailable = new Stack<SqlConnection>();
        /// <summary>
        /// Collection des connexions.
        /// </summary>
        private readonly ConcurrentDictionary<DbConnection, SqlConnection> _ConnectionsList = new ConcurrentDictionary<DbConnection, SqlConnection>();
        /// <summary>
        /// Guards _BaseSchema for BaseSchema, InvalidateSchema and ReloadSchema.
        /// </summary>
        private readonly object _BaseSchemaSyncObject = new object();
        /// <summary>
        /// Bit flags. AssureConnectionIsOK clears Initing and CreatingBase on the first connection,
        /// and the Signal methods set or clear UpdatingSGBDM and ConversionError.
        /// </summary>
        private PoolerState _State = PoolerState.Initing;

        /// <summary>
        /// Both counts are recomputed by _RefreshStats from the list and the stack.
        /// </summary>
        public int NbActiveConnections { get; private set; }
        public int NbUsedConnections { get; private set; }
        /// <summary>
        /// Longest single wait in milliseconds between two tries in GetConnection and
        /// ObtainExclusiveAccess. IsOpen and cancellation are therefore checked again at least
        /// every 500 ms while a caller waits.
        /// </summary>
        private int _SeekCancelTimeOut = 500;

        private VNWURL _dbUrl = new VNWURL();
        public VNWURL DbURL
        {
            get => _dbUrl != null ? _dbUrl.Clone() : new VNWURL();
            set
            {
                // Taking the pool lock means no GetConnection is choosing or opening a connection
                // while the address is swapped.
                lock (_PoolAccessSyncObj)
                {
                    VNWURL oldUrl = _dbUrl;
                    // Every connection is closed and the schema invalidated when the new address
                    // prints differently, or either address is null, or the old host is empty. A
                    // null value is stored as a new VNWURL.
                    if (oldUrl == null || value == null || oldUrl.Host == "" || oldUrl.ToString() != value.ToString())
                    {
                        using (var wt = new ProgressTraitment(LoadResources.LString.From("Fermeture des connexions SQL"), null, null))
                            CloseConnections(wt);
                        InvalidateSchema();
                    }
                    if (value == null)
                        _dbUrl = new VNWURL();
                    else
                        _dbUrl = value;
                }
            }
        }

        public RepCommon.StringSQL.BaseType TypeBase
        {
            get { return RepCommon.StringSQL.GetConnectionType(_dbUrl); }
        }

        /// <summary>
        /// Built lazily on first read, and again after InvalidateSchema or CloseConnections.
        /// </summary>
        public InfoTables BaseSchema
        {
            get
            {
                // The schema is built lazily. A reader that finds it missing waits up to
                // 10000 ms to get a connection, without holding the schema lock meanwhile.
                lock (_BaseSchemaSyncObject)
                {
                    if (_BaseSchema != null)
                        return _BaseSchema;
                }
                // Takes a pooled connection, waiting up to 10000 ms, loads the schema and Delocks
                // the connection. A timeout or connection error comes out of this getter as an
                // exception.
                ReloadSchema(10000);
                lock (_BaseSchemaSyncObject)
                    return _BaseSchema;
            }
        }

        public PoolerState State => _State;

        private InfoTables _BaseSchema;

        public bool IsBaseOkay { get; set; } = false;
        /// <summary>
        /// Checked at the start of GetConnectionAsync and on every turn of the GetConnection loop.
        /// Setting it to false makes waiting callers throw within about one 500 ms wait.
        /// </summary>
        public bool IsOpen { get; set; } = true;

 
        /// <summary>
        /// Maximum de connexions simultanées autorisées 
        /// </summary>
        public int MaxConcurrentConnect { get; set; } = 1;

        /// <summary>
        /// Created signalled, so the first wait returns at once. Delock, ReleaseExclusiveAccess and
        /// a GetConnection try that found nothing call Set. Being auto-reset, each Set releases one
        /// waiter.
        /// </summary>
        private readonly AutoResetEvent _PoolChangedEvent = new AutoResetEvent(true);

        /// <summary>
        /// Serializes choosing connections, exclusive-lock changes, address changes and
        /// CloseConnections. Locks are taken in this order: this one, then _LOCKING_CONTEXTS, then
        /// _ConnectionsList.
        /// </summary>
        private readonly object _PoolAccessSyncObj = new object();

        public async Task<DbConnection> GetConnectionAsync(ProgressTraitment connectTraitment, int timeOut = -1)
        {
            if (!IsOpen)
                throw new Exception("Le pool de connexion est fermé et ne peut délivrer de connexion.");
            DbConnection conn = null;
            // Runs the blocking GetConnection on a thread-pool thread, so the caller's thread does
            // not block while it waits for a connection.
            await Task.Run(() => conn = GetConnection(connectTraitment, timeOut)).ConfigureAwait(false);
            return conn;
        }

        public async Task DelockAsync(DbConnection connection)
        {
            await Task.Run(() => Delock(connection)).ConfigureAwait(false);
        }

        /// <summary>
        /// Cette méthode oblige la génération d'une connexion d'urgence.
        /// </summary>
        /// <param name="ConnectTraitment">Traitement de connexion</param>
        /// <returns></returns>
        public DbConnection GetEmergencyConnection (ProgressTraitment ConnectTraitment)
        {
            // The -1 becomes the 5-minute default wait. EmergencyAccepted = true lets the first
            // connection continue when its schema load fails, and tells the
            // OriginalSqlConnectionEventArgs that an emergency may be handled.
            DbConnection conn = GetConnection(ConnectTraitment, -1, true);
            if (conn == null)
                throw new UEG_Exception(16777252);
            return conn;
        }

        /// <summary>
        /// Met à jour les statistiques de connexions.
        /// </summary>
        private void _RefreshStats()
        {
            // Callers hold lock(_ConnectionsList). For example, 5 connections in the list and 2
            // idle on the stack give NbActiveConnections 5 and NbUsedConnections 3.
            NbActiveConnections = _ConnectionsList.Count;
            NbUsedConnections = _ConnectionsList.Count - _ConnectionsAvailable.Count;
        }

        /// <summary>
        /// Nested exclusive-lock contexts. _LOCKING_CONTEXT mirrors the top of the stack, or is
        /// null when the stack is empty, and both are read and written only under
        /// lock(_LOCKING_CONTEXTS).
        /// </summary>
        private Stack<SqlAccessLockContext> _LOCKING_CONTEXTS = new Stack<SqlAccessLockContext>();
        private SqlAccessLockContext _LOCKING_CONTEXT = null;


        /// <summary>
        /// Cette méthode nettoie la pile des connexions
        /// </summary>
        public void CleanConnectionsQueue(ProgressTraitment tt)
        {
            // Only idle connections are looked at; connections in use are left alone. Moving the
            // stack into newConn and back keeps its order: top A, B, C is popped as A, B, C, comes
            // back C, B, A, and is pushed back so A is on top again.
            lock (_ConnectionsList)
            {
                Stack<SqlConnection> newConn = new Stack<SqlConnection>();
                // Cut-off for OpenedAt. A connection opened 61 minutes ago is closed and removed
                // from _ConnectionsList, and one opened 59 minutes ago goes back on the stack.
                DateTimeOffset d = DateTimeOffset.UtcNow.AddMinutes(-ConnTTL);
                while (_ConnectionsAvailable.Count > 0)
                    newConn.Push(_ConnectionsAvailable.Pop());
                while (newConn.Count > 0)
                {
                    SqlConnection conn = newConn.Pop();
                    if (conn.OpenedAt < d)
                    {
                        //On la ferme mais ne la remet pas dans la queue (en fait on la supprime de l'espace utilisateur)
                        try
                        {
                            tt?.Logs.Debug("Connexion trop âgée, abandon...");
                            Close(conn);
                        }
                        catch (Exception e)
                        {
                            // Close itself ignores errors, so this warning fires only if the debug
                            // log call throws.
                            tt?.Logs.Warning("Erreur à la fermeture de la connexion SQL n°{0} : {1}", conn.Id, e.Message);
                        }
                    }
                    else
                        _ConnectionsAvailable.Push(conn);
                }
            }
        }

        public int ExclusiveLockProgress
        {
            get
            {
                // Returns 0 while no exclusive context is held.
                lock (_LOCKING_CONTEXTS)
                    return _LOCKING_CONTEXT?.LockProgress ?? 0;
            }
        }

        public SqlMaintenanceOperation ExclusiveLockReason
        {
            get
            {
                lock (_LOCKING_CONTEXTS)
                    return _LOCKING_CONTEXT?.LockReason ?? SqlMaintenanceOperation.None;
            }
        }

        /// <summary>
        /// Rechercher la queue associée à la connexion
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="nouveau">Indique que la connexion n'avait jamais été utilisée (pas de check)</param>
        /// <returns>Connexion retenue</returns>
        private SqlConnection _FindAvailableConnection(ProgressTraitment tt, ref bool nouveau)
        {
            // Called from GetConnection while _PoolAccessSyncObj is held. Returns a wrapper
            // already marked InUse, or null when no idle connection passes the checks and the
            // limit allows no new one.
            lock (_ConnectionsList)
            {
                var now = DateTimeOffset.UtcNow;
                if (_NextTTLControl < now)
                {
                    CleanConnectionsQueue(tt);
                    // ConnTTL / 2 is integer division, giving 30 minutes until the next cleanup.
                    _NextTTLControl = now.AddMinutes(ConnTTL / 2);
                }
                // Keeps popping until one connection passes. Each connection that is too old, or
                // whose probe throws or returns something other than 99, reaches Close below and
                // leaves the pool.
                while (_ConnectionsAvailable.Count > 0)
                {
                    var conn = _ConnectionsAvailable.Pop();
                    try
                    {
                        _RefreshStats();
                        // Unlike the cleanup, this compares LastEvent, which Delock stamps, with
                        // the TTL. It measures time since the connection was last handed out or
                        // given back, not time since it was opened.
                        if (conn.LastEvent > now.AddMinutes(-ConnTTL))
                        {
                            conn.InitiatorCtxId = tt.Logs?.CtxID ?? "";
                            conn.LastOwningProcessId = tt.ID;
                            // The process log is reversed and joined with " > ", so the outermost
                            // step comes first, for example "Import > Attente de connexion SQL".
                            conn.LastProcessTitle = string.Join(" > ", tt.DumpProcessLog().AsEnumerable().Reverse().Select(p => p.ToString()));
                            conn.InUse = true;
                            conn.LastEvent = now;
                            conn.UsageCount++;
                            // Connections opened in the last 5 seconds skip the round trip, unless
                            // the DbConnection is Closed.
                            if ((now - conn.OpenedAt).TotalSeconds > ConnCheckInterval || conn.DbConnection.State == ConnectionState.Closed)
                            {
                                // On vérifie la connexion au-delà de 5 secondes d'ancienneté. 
                                using (var command = conn.DbConnection.CreateCommand())
                                {
                                    conn.SQLCommand = "SELECT 99";
                                    command.CommandText = "SELECT 99";
                                    command.CommandTimeout = ConnCheckInterval;
                                    // Any result other than 99 throws here, and the catch below
                                    // drops the connection so the loop tries the next one.
                                    if (Convert.ToInt16(command.ExecuteScalar()) != 99)
                                        throw new Exception("Connexion SQL instable !");
                                }
                                conn.LastChecked = now;
                            }

                            conn.SQLCommand = "";
                            return conn;
                        }
                        else
                            tt?.Logs.Debug("Connexion trop âgée, abandon...");
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            // Logging failures are swallowed so the connection is still closed at
                            // the next step.
                            tt?.Logs.Warning("Abandon de la connexion SQL n°{0} suite à l'erreur : {1}", conn.Id, e.Message);
                        }
                        catch { }
                    }
                    Close(conn);
                }
                // MaxConcurrentConnect defaults to 1, and 0 means no limit. With a limit of 3 and
                // 3 connections all in use, nothing is created and the method returns null, so
                // GetConnection waits.
                int mc = MaxConcurrentConnect;
                if (mc == 0 || NbActiveConnections < mc)
                {
                    // On crée une nouvelle connexion...
                    var conn = new SqlConnection(RepCommon.StringSQL.CreateConnection(_dbUrl));
                    // The new DbConnection is not opened here. AssureConnectionIsOK opens it when
                    // its state is Closed or Broken, and it gets no SELECT 99 probe.
                    if (conn.DbConnection == null)
                        throw new Exception("Impossible de créer une nouvelle connexion !");
                    conn.InitiatorCtxId = tt.Logs?.CtxID ?? "";
                    conn.LastOwningProcessId = tt.ID;
                    conn.LastProcessTitle = string.Join(" > ", tt.DumpProcessLog().AsEnumerable().Reverse().Select(p => p.ToString()));
                    conn.InUse = true;
                    conn.LastEvent = now;
                    conn.UsageCount++;
                    // Tells GetConnection that this connection is new, so it applies the 12/50/50
                    // planner settings once.
                    nouveau = true;
                    // Fails only if the same DbConnection object is already a key.
                    if (!_ConnectionsList.TryAdd(conn.DbConnection, conn))
                        throw new Exception("Impossible d'ajouter la nouvelle connexion à la liste des connexions.");
                    _RefreshStats();
                    return conn;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the wrapper from _ConnectionsList before closing it, and swallows every error so
        /// callers can close a connection from inside their own error handling.
        /// </summary>
        private void Close(SqlConnection Connection)
        {
            lock (_ConnectionsList)
            {
                try
                {
                    _ConnectionsList.TryRemove(Connection.DbConnection, out _);
                    _RefreshStats();
                    Connection.InUse = false;
                    Connection.LastEvent = DateTimeOffset.UtcNow;
                    Connection.DbConnection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// On vérifie la validité de la connexion.
        /// </summary>
        /// <param name="ConnectTraitment">Suivi du traitement</param>
        /// <param name="Connection">Connexion cible</param>
        /// <param name="EmergencyAccepted">Urgence acceptée</param>
        private void AssureConnectionIsOK(ProgressTraitment ConnectTraitment, SqlConnection Connection, bool EmergencyAccepted)
        {
            // Only a Closed or Broken connection is (re)opened. An open reused connection skips
            // the first-connection handling and the NewSqlConnection event.
            if (Connection.DbConnection.State == ConnectionState.Broken || Connection.DbConnection.State == ConnectionState.Closed)
            {

                ConnectTraitment.Logs.Debug("Nouvelle connexion SQL sur «{0}»", _dbUrl.ToSecureString());
                try
                {
                    // Closing before Open resets a Broken connection. Errors here are ignored
                    // because the connection is being replaced anyway.
                    Connection.DbConnection.Close();
                }
                catch { }
                Connection.DbConnection.Open();
                // Captures the server's planner values before GetConnection applies 12/50/50 to
                // new connections, so RestaureOptimisation has the right values.
                Connection.SauveOptimisation(ConnectTraitment);
                if (_DoOriginalConnection)
                {
                    if (Connection.DbConnection != null)
                    {
                        Version v = null;
                        try
                        {
                            if (RepCommon.StringSQL.GetConnectionType(_dbUrl) == RepCommon.StringSQL.BaseType.Postgres)
                            {
                                string[] digits = Connection.DbConnection.ServerVersion.Split(
                                    new char[] { ' ', '.', ',', ';' });
                                if (digits.Length > 3)
                                    v = new Version(Convert.ToInt32(digits[0]), Convert.ToInt32(digits[1]),
                                        Convert.ToInt32(digits[2]), Convert.ToInt32(digits[3]));
                                else if (digits.Length > 2)
                                    v = new Version(Convert.ToInt32(digits[0]), Convert.ToInt32(digits[1]),
                                        Convert.ToInt32(digits[2]), 0);
                                else if (digits.Length > 1)
                                    v = new Version(Convert.ToInt32(digits[0]), Convert.ToInt32(digits[1]),
                                        0, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            ConnectTraitment.Logs.Warning(e, "Impossible de rétribuer la version du serveur SQL !");
                        }
                        VersionSGBDM = v;
                        // Reads internaldatas once for each first connection. The result is null
                        // if the row or the table is missing.
                        _DeclinedSGBDMVersion = ReadDeclinedSGBDMVersion(Connection.DbConnection);
                    }
                    OriginalSqlConnectionEventArgs openEvt = new OriginalSqlConnectionEventArgs
                    {
                        ConnectionTraitment = ConnectTraitment,
                        SqlConnection = Connection.DbConnection,
                        EmergencyAccepted = EmergencyAccepted
                    };
                    // A Prepare handler may cancel before the schema is read. The CancelException
                    // passes through GetConnection, which closes this connection and wraps the
                    // error.
                    PrepareOriginalSqlConnection?.Invoke(this, openEvt);
                    if (openEvt.CancelConnection)
                        throw new CancelException(true);

                    _State &= ~PoolerState.CreatingBase;
                    _State &= ~PoolerState.Initing;

                    // Si on ne peut lire la base c'est normal...
                    try
                    {
                        // A schema read failure stops the connection unless an emergency was
                        // accepted. In that case the connection is kept even without a schema.
                        ReloadSchema(Connection.DbConnection);
                    }
                    catch
                    {
                        if (!EmergencyAccepted)
                            throw;
                    }
                    if (OriginalSqlConnection != null)
                    {
                        OriginalSqlConnection(this, openEvt);
                        // A handler that sets EmergencyDone makes this an emergency connection,
                        // which Delock closes instead of pooling.
                        Connection.Emergency = openEvt.EmergencyDone;
                        if (openEvt.CancelConnection)
                        {
                            // When the handler cancels, the pool is still marked connected before
                            // the CancelException leaves.
                            _Connected = true;
                            throw new CancelException(true);
                        }
                    }

                    // After an emergency connection the flag stays true, so the next opened
                    // connection repeats the first-connection handling.
                    if (!Connection.Emergency)
                        _DoOriginalConnection = false;

                    _Connected = true;

                }
                // Fires for every connection opened here, first connection or not.
                NewSqlConnection?.Invoke(ConnectTraitment, this, Connection.DbConnection);
            }
        }

        public DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut = -1)
        {
            return GetConnection(ConnectTraitment, TimeOut, false);
        }

        public virtual DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut, bool EmergencyAccepted)
        {
            var tt = ConnectTraitment;
            bool useAlone = false;
            // With no traitment, a local one is created so logging and cancel checks work, and the
            // finally below disposes it.
            if (tt == null)
            {
                tt = new ProgressTraitment(LoadResources.LString.From("Interrogation base"), null, null);
                ConnectTraitment = tt;
                useAlone = true;
            }
            try
            {
                // -1 means a 300000 ms (5 minute) total wait: TimeOut is never
                // -1 below, so the remaining-time check always runs.
                if (TimeOut == -1)
                    TimeOut = 300000;
                // This step title is the suffix that SqlConnectionInfo removes from
                // LastProcessTitle.
                using (ConnectTraitment.Doing("Attente de connexion SQL"))
                {
                    DateTime startTime = DateTime.UtcNow;
                    while (true)
                    {
                        if (!IsOpen)
                            throw new Exception("Le pool de connexion est fermé et ne peut délivrer de connexion.");
                        tt?.CancelCheck();
                        try
                        {
                            SqlConnection connection = null;
                            if (tt != null)
                            {
                                // Waits up to the whole TimeOut for the pool lock, not only the
                                // time left. A failure throws TimeoutException, which the catch
                                // below wraps.
                                if (!tt.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                                    throw new TimeoutException();
                            }
                            else
                                if (!Monitor.TryEnter(_PoolAccessSyncObj, TimeOut)) 
                                    throw new TimeoutException();
                            try
                            {
                                if (_dbUrl.Host == "")
                                    throw new UEG_Exception(33554570);
                                // ObtainExclusiveAccess retourne null si la demande de verrouillage 
                                // a été faite par le processus courant
                                SqlAccessLockContext ctx;
                                lock (_LOCKING_CONTEXTS)
                                    ctx = _LOCKING_CONTEXT;
                                // While an exclusive context is held, only the thread that took it
                                // gets connections. Other threads skip the search and wait.
                                if (ctx == null || ctx.LockingThread == Thread.CurrentThread)
                                {
                                    bool nouveau = false;
                                    connection = _FindAvailableConnection(ConnectTraitment, ref nouveau);
                                    if (connection != null)
                                    {
                                        try
                                        {
                                            AssureConnectionIsOK(ConnectTraitment, connection, EmergencyAccepted);
                                            if (nouveau)
                                                connection.SetOptimisation(null, 12, 50, 50);
                                            return connection.DbConnection;
                                        }
                                        catch (Exception exc)
                                        {
                                            // Any failure while opening closes and removes the
                                            // wrapper, so it is not left marked InUse. The
                                            // exception then goes to the outer catch.
                                            Close(connection);
                                            throw exc;
                                        }
                                    }   
                                }
                            }
                            finally
                            {
                                // The pool lock is released before the wait below, so Delock and
                                // other callers can go ahead.
                                Monitor.Exit(_PoolAccessSyncObj);
                            }
                            // On a pas trouvé de connexion, mais on n'a pas pu non plus en initialiser une nouvelle.
                            _PoolChangedEvent.Set();
                        }
                        catch (Exception e)
                        {
                            // Every failure inside the try, including pool-lock timeouts and
                            // cancellations, is wrapped with host[:port]. Host "db1" with port
                            // 5432 gives "db1:5432", and port 0 gives "db1".
                            string url = _dbUrl.Host;
                            if (_dbUrl.Port > 0)
                                url += ":" + _dbUrl.Port.ToString();
                            throw new UEG_Exception(e, 16777251, url);
                        }
                        // Waits 500 ms at most, or less near the deadline. With the 300000 ms
                        // default and 299800 ms gone, TT is 200 and the wait is cut to 200. At
                        // 300000 ms or more a plain TimeoutException is thrown without the wrap.
                        int l_SeekCancelTimeOut = _SeekCancelTimeOut;
                        if (TimeOut != -1)
                        {
                            // On calcul le temps restant à la dernière seconde
                            int TT = TimeOut - (int)(DateTime.UtcNow - startTime).TotalMilliseconds;
                            if (TT <= 0)
                                throw new TimeoutException();
                            if (TT <= l_SeekCancelTimeOut)
                                l_SeekCancelTimeOut = TT;
                        }
                        _PoolChangedEvent.WaitOne(l_SeekCancelTimeOut);
                    }
                }
            }
            finally
            {
                // Only a traitment created by this method is disposed.
                if (useAlone)
                    tt.Dispose();
            }
        }

        /// <summary>
        /// Cette méthode détermine si une exception est liée à une surcharge du SGBDM
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool IsSGBDMOverloaded(DbException e)
        {
            // Case-insensitive substring test, so "Timeout expired" matches through "timeout". The
            // test reads only the message text, not any error code.
            string msg = e.Message.ToLower();
            return (msg.Contains("timeout") || msg.Contains("deadlock") || msg.Contains("could not read block") || 
                msg.Contains("canceling statement due")|| msg.Contains("permission denied") || msg.Contains("invalid block"));
        }

        /// <summary>
        /// Cette méthode détermine si une exception est liée à une surcharge du SGBDM
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool IsSGBDMOverloaded(Exception e)
        {
            // False when UEG_Exception.ContainsDbError returns null. Otherwise the DbException it
            // returns is tested with the message rules above.
            var ue = UEG_Exception.ContainsDbError(e);
            return (ue != null && IsSGBDMOverloaded(ue));
        }

        /// <summary>
        /// Key in internaldatas under which SignalNoSGBDMUpdateWanted stores the declined version
        /// text.
        /// </summary>
        const string DeclinedSGBDMVersionName = "SGBDM_NO_UPDATE";

        /// <summary>
        /// Version conseillée du serveur de bases de données dont l'administrateur a refusé la mise
        /// à jour (internaldatas SGBDM_NO_UPDATE) ; null quand il n'en a refusé aucune.
        /// </summary>
        string _DeclinedSGBDMVersion;

        static string ReadDeclinedSGBDMVersion(DbConnection connection)
        {
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT data_value FROM internaldatas WHERE data_name = @name";
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "name";
                    parameter.Value = DeclinedSGBDMVersionName;
                    command.Parameters.Add(parameter);
                    // ExecuteScalar returns null when no row matches, and 'as string' gives null
                    // for any non-string value. Only a DbException is caught; other errors
                    // propagate.
                    return command.ExecuteScalar() as string;
                }
            }
            catch (DbException)
            {
                // Base pas encore créée
                return null;
            }
        }

        /// <summary>
        /// Le serveur de bases de données est plus ancien que la version conseillée, et
        /// l'administrateur n'a pas refusé cette mise à jour.
        /// </summary>
        public bool Is_SGBDM_Updatable
        {
            get { return Version_Actuelle < Version_A_Avoir && _DeclinedSGBDMVersion != Version_A_Avoir.ToString(); }
        }

        /// <summary>
        /// L'administrateur refuse la mise à jour du serveur vers la version conseillée : gardé dans
        /// internaldatas, Is_SGBDM_Updatable devient faux jusqu'à ce qu'une autre version soit
        /// conseillée.
        /// </summary>
        public void SignalNoSGBDMUpdateWanted(ProgressTraitment tt, DbConnection connection)
        {
            string version = Version_A_Avoir.ToString();
            using (tt.Doing("Refus de la mise à jour du serveur de bases de données"))
            using (DbCommand command = connection.CreateCommand())
            {
                // PostgreSQL upsert, which needs a unique constraint on data_name, replaces any
                // earlier declined version.
                command.CommandText = "INSERT INTO internaldatas (data_name, data_value) VALUES (@name, @value) ON CONFLICT (data_name) DO UPDATE SET data_value = EXCLUDED.data_value";
                DbParameter name = command.CreateParameter();
                name.ParameterName = "name";
                name.Value = DeclinedSGBDMVersionName;
                command.Parameters.Add(name);
                DbParameter value = command.CreateParameter();
                value.ParameterName = "value";
                value.Value = version;
                command.Parameters.Add(value);
                command.ExecuteNonQuery();
            }
            // The cache is updated only after the write succeeded, because ExecuteNonQuery throws
            // first on failure.
            _DeclinedSGBDMVersion = version;
        }

        public void SignalSGBDMLockForUpdate(bool Block)
        {
            // Sets or clears only the UpdatingSGBDM bit and keeps the other flags.
            if (Block)
                _State |= PoolerState.UpdatingSGBDM;
            else
                _State &= ~PoolerState.UpdatingSGBDM;
        }

        public void SignalConversionError()
        {
            // No member of this class clears ConversionError once it is set.
            _State |= PoolerState.ConversionError;
        }

        public async Task SetOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection,
            int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            await Task.Run(() =>
            {
                // Does nothing when the DbConnection was not handed out by this pool, or has been
                // closed out of it since.
                if (_ConnectionsList.TryGetValue(SqlConnection, out SqlConnection conn))
                    conn.SetOptimisation(tt, geqo_threshold, join_collapse_limit, from_collapse_limit);
            }
                ).ConfigureAwait(false); ;
        }

        public async Task RestaureOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection)
        {
            await Task.Run(() =>
            {
                if (_ConnectionsList.TryGetValue(SqlConnection, out SqlConnection conn))
                    conn.RestaureOptimisation(tt);
            }
                ).ConfigureAwait(false);
        }

        public void ForceRemiseAJour(ProgressTraitment SetTraitment, DbConnection SqlConnection, string NomFichier, decimal version)
        {
            // The table name has its quotes doubled and goes into the SQL text; a null name
            // becomes ''. The decimal is formatted by FormatSQLDecimal, and an existing row for
            // the name gets the new version.
            SQLDirectReader QD = new SQLDirectReader(
                SqlConnection,
                new SQLQuery(0, 
                TypeQuery.NonQuery, 
                $"INSERT INTO tableversion (nomtable, version) values('{NomFichier?.Replace("'", "''")}', {RepCommon.StringSQL.FormatSQLDecimal(version)}) ON CONFLICT (nomtable) DO UPDATE SET version = {RepCommon.StringSQL.FormatSQLDecimal(version)}")
                );
            QD.Execute(SetTraitment);
        }

        /// <summary>
        /// Valeurs internes du pool, rangées dans la table internaldatas sous leur nom.
        /// </summary>
        public enum InternalDataTypes
        {
            /// <summary>
            /// The member names are the data_name keys, through ToString. Renaming one points at a
            /// different row.
            /// </summary>
            DB_MAINTENANCE,
            EMElementsVersion,
            RemoteConfigurationNoMagasin,
        }

        /// <summary>
        /// Lit une valeur interne ; DefaultValue when it is absent or NULL.
        /// </summary>
        public string GetInternalDataValue(ProgressTraitment tt, DbConnection SqlConnection, InternalDataTypes Type, string DefaultValue)
        {
            using (DbCommand command = SqlConnection.CreateCommand())
            {
                command.CommandText = "SELECT data_value FROM internaldatas WHERE data_name = @name";
                // InternalDataTypes.DB_MAINTENANCE is looked up as data_name "DB_MAINTENANCE". No
                // row (null) or a NULL column (DBNull) gives DefaultValue.
                _AddParameter(command, "name", Type.ToString());
                object value = command.ExecuteScalar();
                return value == null || value is DBNull ? DefaultValue : Convert.ToString(value);
            }
        }

        /// <summary>
        /// Ecrit une valeur interne, en la créant au besoin.
        /// </summary>
        public void SetInternalDataValue(ProgressTraitment tt, DbConnection SqlConnection, InternalDataTypes Type, string Value)
        {
            using (DbCommand command = SqlConnection.CreateCommand())
            {
                command.CommandText = "INSERT INTO internaldatas (data_name, data_value) VALUES (@name, @value) " +
                    "ON CONFLICT (data_name) DO UPDATE SET data_value = EXCLUDED.data_value";
                _AddParameter(command, "name", Type.ToString());
                // A null Value is stored as SQL NULL, which GetInternalDataValue reads back as its
                // DefaultValue.
                _AddParameter(command, "value", Value);
                command.ExecuteNonQuery();
            }
        }

        private static void _AddParameter(DbCommand Command, string Name, object Value)
        {
            DbParameter parameter = Command.CreateParameter();
            parameter.ParameterName = Name;
            // ADO.NET needs DBNull.Value, not null, for an SQL NULL parameter.
            parameter.Value = Value ?? (object)DBNull.Value;
            Command.Parameters.Add(parameter);
        }

        public void SetOptimisation(ProgressTraitment tt, DbConnection SqlConnection,
            int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            // Ignored for connections that are not in the pool.
            if (_ConnectionsList.TryGetValue(SqlConnection, out SqlConnection conn))
                conn.SetOptimisation(tt, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public void RestaureOptimisation(ProgressTraitment tt, DbConnection SqlConnection)
        {
            if (_ConnectionsList.TryGetValue(SqlConnection, out SqlConnection conn))
                conn.RestaureOptimisation(tt);
        }

        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, 
            DbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain = null)
        {
            // -1 with no traitment waits for the pool lock with no time limit, and retries with no
            // deadline.
            return ObtainExclusiveAccess(LockTraitment, SqlConnection, Reason, Explain, -1);
        }

        /// <summary>
        /// Obtient un accès exclusif au pool : toutes les connexions autres que
        /// celle fournie sont fermées tant que le verrou est tenu.
        /// </summary>
        /// <param name="Reason"></param>
        /// <param name="Explain"></param>
        /// <returns>Valeur d'accès exclusive</returns>
        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, 
            DbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain, int TimeOut)
        {
            // One context is made before the loop and pushed at most once. The same thread may
            // nest calls, and each one pushes its own context.
            var ctx = new SqlAccessLockContext(Reason, Explain);
            DateTime startTime = DateTime.UtcNow;
            while (true)
            {
                if (LockTraitment != null)
                {
                    if (!LockTraitment.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                        throw new TimeoutException();
                }
                else
                {
                    // Without a traitment, -1 blocks on Monitor.Enter for as long as needed.
                    if (TimeOut == -1)
                        Monitor.Enter(_PoolAccessSyncObj);
                    else if (!Monitor.TryEnter(_PoolAccessSyncObj, TimeOut))
                        throw new TimeoutException();
                }
                try
                {
                    lock (_LOCKING_CONTEXTS)
                    {
                        // Granted when no context is held, or when the current holder is this
                        // thread.
                        if (_LOCKING_CONTEXT == null || _LOCKING_CONTEXT.LockingThread == Thread.CurrentThread)
                        {
                            _LOCKING_CONTEXTS.Push(ctx);
                            _LOCKING_CONTEXT = ctx;
                            // Et on ferme les autres connexions.
                            foreach (var conn in _ConnectionsList.Values)
                            {
                                // Closes every connection, in use or idle, except the one given,
                                // and removes it from _ConnectionsList. Passing null closes them
                                // all. ConcurrentDictionary allows removal during this
                                // enumeration.
                                if (conn.DbConnection != SqlConnection)
                                    Close(conn);
                            }
                            return ctx;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_PoolAccessSyncObj);
                }
                // Same slicing as GetConnection. With TimeOut -1 it retries every 500 ms, or
                // sooner when signalled, until the holder releases.
                int l_SeekCancelTimeOut = _SeekCancelTimeOut;
                if (TimeOut != -1)
                {
                    // On calcul le temps restant à la dernière seconde
                    int TT = TimeOut - (int)(DateTime.UtcNow - startTime).TotalMilliseconds;
                    if (TT <= 0)
                        throw new TimeoutException();
                    if (TT <= l_SeekCancelTimeOut)
                        l_SeekCancelTimeOut = TT;
                }
                _PoolChangedEvent.WaitOne(l_SeekCancelTimeOut);
            }
        }

        public void ReleaseExclusiveAccess(SqlAccessLockContext Context)
        {
            lock (_LOCKING_CONTEXTS)
            {
                // Throws when nothing is held.
                if (_LOCKING_CONTEXTS.Count < 1)
                    throw new Exception(LoadResources.LoadPack.Translate("Aucun de verrouillage en cours !"));
                // Pops the most recent context and does not compare it with Context, so nested
                // locks must be released in the reverse order of obtaining them.
                _LOCKING_CONTEXTS.Pop();
                if (_LOCKING_CONTEXTS.Count > 0)
                    _LOCKING_CONTEXT = _LOCKING_CONTEXTS.Peek();
                else
                    _LOCKING_CONTEXT = null;
            }
            // Wakes one waiter of GetConnection or ObtainExclusiveAccess so it retries at once.
            _PoolChangedEvent.Set();
        }

        public void InvalidateSchema()
        {
            lock (_BaseSchemaSyncObject)
                _BaseSchema = null;
        }

        public void ReloadSchema(DbConnection SqlConnection)
        {
            // The schema lock is held for the whole read, so a BaseSchema reader waits for it and
            // never sees a half-built schema. The nested lock in InvalidateSchema is reentrant.
            lock (_BaseSchemaSyncObject)
            {
                InvalidateSchema();
                _BaseSchema = InfoTables.GetShema(SqlConnection);
            }
        }

        public bool GetBaseIntegrity(Exception ex, DbConnection SqlConnection)
        {
            Exception sourceExc = ex;
            // Starts true only when the connection is neither Broken nor Closed. A null ex leaves
            // that result unchanged.
            bool resultat = ((SqlConnection.State & ConnectionState.Broken) != ConnectionState.Broken
                && SqlConnection.State != ConnectionState.Closed);
            for (; sourceExc != null; sourceExc = sourceExc.InnerException)
            {
                // 16777251 is the code GetConnection wraps its failures in. Finding it, or a
                // CancelException, anywhere in the InnerException chain makes the result false.
                if (sourceExc is UEG_Exception uegSourceException && uegSourceException.UError.IdErr == 16777251)
                {
                    resultat = false;
                    break;
                }
                else if (sourceExc is CancelException)
                {
                    resultat = false;
                    break;
                }
            }
            return resultat;
        }

        /// <summary>
        /// Met à jour le schéma de la base de données
        /// </summary>
        public void ReloadSchema(int Timeout)
        {
            using (ProgressTraitment wt = new ProgressTraitment(LoadResources.LString.From("Rechargement du schéma de la base de données"), null, null))
                ReloadSchema(wt, Timeout);
        }

        /// <summary>
        /// Met à jour le schéma de la base de données
        /// </summary>
        /// <param name="LoadTraitment"></param>
        public void ReloadSchema(ProgressTraitment LoadTraitment, int Timeout)
        {
            // Waits for a pooled connection like any caller, and may throw on timeout. The finally
            // always gives the connection back with Delock.
            DbConnection sqlConnection = GetConnection(LoadTraitment, Timeout);
            try
            {
                ReloadSchema(sqlConnection);
            }
            finally
            {
                Delock(sqlConnection);
            }
        }

        /// <summary>
        /// Marque la connexion comme utilisable. Si elle avait été ouverte en mode urgence,
        /// la liaison est simplement fermée.
        /// </summary>
        /// <param name="Connection">Connection à débloquer</param>
        public void Delock(DbConnection Connection)
        {
            // A null handle is ignored.
            if (Connection == null)
                return;
            lock (_ConnectionsList)
            {
                // Acts only on a connection that is in the pool and InUse. A second Delock of the
                // same handle, or a handle dropped by CloseConnections or ObtainExclusiveAccess,
                // does nothing.
                if (_ConnectionsList.TryGetValue(Connection, out SqlConnection sqlConnection) && sqlConnection != null)
                    if (sqlConnection.InUse)
                    {
                        sqlConnection.InUse = false;
                        sqlConnection.LastEvent = DateTimeOffset.UtcNow;
                        // Emergency connections are closed and leave the pool instead of going
                        // back onto the stack.
                        if (sqlConnection.Emergency)
                            Close(sqlConnection);
                        else
                        {
                            _ConnectionsAvailable.Push(sqlConnection);
                            _RefreshStats();
                        }
                    }
            }
            // Signalled even when nothing changed, so a waiter may retry once for nothing.
            _PoolChangedEvent.Set();
        }

        public void CloseConnections(ProgressTraitment closeTraitment)
        {
            // Collects the handles under both locks and empties the pool, then closes them after
            // the locks are released, so slow closes do not block other callers. Connections in
            // use are closed too, and their later Delock does nothing.
            List<IDbConnection> l = null;
            lock (_PoolAccessSyncObj)
            {
                lock (_ConnectionsList)
                {
                    if (_ConnectionsList.Count > 0)
                    {
                        closeTraitment.Logs.Debug("Fermeture des liens SQL !");
                        foreach (DbConnection conn in _ConnectionsList.Keys)
                        {
                            if (l == null)
                                l = new List<IDbConnection>();
                            l.Add(conn);
                        }
                        _ConnectionsAvailable.Clear();
                        _ConnectionsList.Clear();
                        _RefreshStats();

                    }
                }

                // On force le schéma a être relu.
                InvalidateSchema();

                // The next connection opened runs the first-connection handling again and reloads
                // the schema.
                _DoOriginalConnection = true;
                _Connected = false;
            }
            if (l != null)
            {
                foreach (var conn in l)
                {
                    try { conn.Close (); } catch { }
                }
            }
        }

        public bool TestConnector(ProgressTraitment Traitment, DbConnection Connection)
        {
            //Test pour voir si la liaison a un sens :
            bool isOk = false;
            // Eight random bytes give a 12-character Base64 challenge. Base64 text has no quote
            // character, so it can sit inside the SQL literal as it is.
            RandomNumberGenerator RNG = RandomNumberGenerator.Create();
            byte[] RandomData = new byte[8];
            RNG.GetBytes(RandomData);
            string challenge = Convert.ToBase64String(RandomData);
            try
            {
                SQLDirectReader SD = new SQLDirectReader(Connection,
                    string.Format("SELECT '{0}'", challenge));
                SD.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // True only if a returned row equals the challenge. Any exception from the
                    // reader is swallowed and leaves the result false.
                    while (SqlDataResult.DataReader.Read())
                        if (SqlDataResult.DataReader.GetString(0) == challenge)
                            isOk = true;
                };
                SD.Execute(Traitment);
            }
            catch (Exception)
            {
            }
            return isOk;
        }
    }


}
