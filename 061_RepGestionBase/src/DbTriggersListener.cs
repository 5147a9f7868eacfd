using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LoadResources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using RepCommon;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Déclencheurs de la base d'un service de réplication. Des déclencheurs PostgreSQL notifient
    /// (NOTIFY rep_triggers) les changements des tables : un déclencheur d'instruction sur chaque
    /// table quand un gestionnaire suit toute la base, un déclencheur de ligne (avec les valeurs de
    /// la ligne) sur les tables dont les lignes sont suivies. Une connexion à part écoute ces
    /// notifications et les remet, par lots, aux gestionnaires enregistrés.
    /// <para>Rien n'est posé ni écouté avant que le pool du service ait fait accepter sa première
    /// connexion (licence, mises à jour de la base) ; les déclencheurs sont posés de nouveau à
    /// chaque première connexion acceptée du pool.</para>
    /// </summary>
    internal class DbTriggersListener
    {
        /// <summary>
        /// Canal des notifications.
        /// </summary>
        internal const string Channel = "rep_triggers";

        const string RowTrigger = "rep_triggers_row";
        const string StatementTrigger = "rep_triggers_stmt";

        /// <summary>
        /// Une notification dépasse au plus 8000 octets : au-delà, la ligne est réduite à son
        /// numéro et à ses champs changés, puis omise.
        /// </summary>
        const string RowFunctionSql = @"CREATE OR REPLACE FUNCTION rep_triggers_row() RETURNS trigger AS $BODY$
DECLARE
	rec json;
	changed text[];
	payload text;
BEGIN
	IF TG_OP = 'DELETE' THEN
		rec := row_to_json(OLD);
	ELSE
		rec := row_to_json(NEW);
	END IF;
	IF TG_OP = 'UPDATE' THEN
		SELECT array_agg(n.key ORDER BY n.ord) INTO changed
			FROM json_each_text(rec) WITH ORDINALITY AS n(key, value, ord)
			JOIN json_each_text(row_to_json(OLD)) AS o(key, value) ON o.key = n.key
			WHERE n.value IS DISTINCT FROM o.value AND n.key <> 't_lastmodif';
		IF changed IS NULL THEN
			RETURN NULL;
		END IF;
	END IF;
	payload := json_build_object('k', 'r', 't', TG_TABLE_NAME, 'o', TG_OP, 'c', changed,
		'r', (SELECT json_object_agg(f.key, f.value ORDER BY f.ord) FROM json_each_text(rec) WITH ORDINALITY AS f(key, value, ord)))::text;
	IF octet_length(payload) > 7900 THEN
		payload := json_build_object('k', 'r', 't', TG_TABLE_NAME, 'o', TG_OP, 'c', changed,
			'r', (SELECT json_object_agg(f.key, f.value ORDER BY f.ord) FROM json_each_text(rec) WITH ORDINALITY AS f(key, value, ord)
				WHERE f.key = 'no_' || TG_TABLE_NAME OR (f.key = ANY(changed) AND octet_length(f.value) <= 1000)))::text;
	END IF;
	IF octet_length(payload) > 7900 THEN
		payload := json_build_object('k', 'r', 't', TG_TABLE_NAME, 'o', TG_OP, 'c', changed)::text;
	END IF;
	PERFORM pg_notify('rep_triggers', payload);
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql";

        const string StatementFunctionSql = @"CREATE OR REPLACE FUNCTION rep_triggers_stmt() RETURNS trigger AS $BODY$
BEGIN
	PERFORM pg_notify('rep_triggers', json_build_object('k', 's', 't', TG_TABLE_NAME, 'o', TG_OP)::text);
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql";

        /// <summary>
        /// Attente (ms) entre deux contrôles d'arrêt.
        /// </summary>
        const int WaitStep = 1000;

        /// <summary>
        /// Un lot se ferme après ce silence (ms), ou à BatchMax notifications.
        /// </summary>
        const int BatchGap = 50;
        const int BatchMax = 1000;

        /// <summary>
        /// Attente (ms) avant de se reconnecter après une erreur.
        /// </summary>
        const int RetryDelay = 10000;

        readonly ReplicationDaemon _Daemon;
        readonly object _Sync = new object();
        readonly List<Action<DbTriggerEventArgs>> _DbHandlers = new List<Action<DbTriggerEventArgs>>();
        readonly Dictionary<string, List<Action<TableTriggerEventArgs>>> _TableHandlers = new Dictionary<string, List<Action<TableTriggerEventArgs>>>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> _RowTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        volatile bool _PoolAccepted;
        volatile bool _InstallNeeded = true;
        bool _Started;
        CancellationTokenSource _Cancel;
        Task _Loop;

        public DbTriggersListener(ReplicationDaemon daemon)
        {
            _Daemon = daemon;
        }

        public void AddDbHandler(Action<DbTriggerEventArgs> handler, IEnumerable<string> rowTables)
        {
            lock (_Sync)
            {
                _DbHandlers.Add(handler);
                foreach (var table in rowTables)
                    _RowTables.Add(table);
            }
            InstallAgain();
            StartLoop();
        }

        public void AddTableHandler(string table, Action<TableTriggerEventArgs> handler)
        {
            lock (_Sync)
            {
                if (!_TableHandlers.TryGetValue(table, out var handlers))
                    _TableHandlers[table] = handlers = new List<Action<TableTriggerEventArgs>>();
                handlers.Add(handler);
                _RowTables.Add(table);
            }
            InstallAgain();
            StartLoop();
        }

        /// <summary>
        /// Le pool a fait accepter une connexion : les déclencheurs sont (re)posés.
        /// </summary>
        public void PoolAccepted()
        {
            _PoolAccepted = true;
            InstallAgain();
        }

        public void InstallAgain()
        {
            _InstallNeeded = true;
        }

        public void Start()
        {
            lock (_Sync)
                _Started = true;
            StartLoop();
        }

        void StartLoop()
        {
            lock (_Sync)
            {
                if (!_Started || _Loop != null || (_DbHandlers.Count == 0 && _TableHandlers.Count == 0))
                    return;
                _Cancel = new CancellationTokenSource();
                var token = _Cancel.Token;
                _Loop = Task.Factory.StartNew(() => Run(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        public void Stop()
        {
            Task loop;
            lock (_Sync)
            {
                _Started = false;
                loop = _Loop;
                _Cancel?.Cancel();
                _Loop = null;
                _PoolAccepted = false;
            }
            if (loop != null)
                loop.Wait(WaitStep + RetryDelay);
        }

        void Run(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                if (!_PoolAccepted)
                {
                    ct.WaitHandle.WaitOne(WaitStep);
                    continue;
                }
                try
                {
                    Listen(ct);
                }
                catch (Exception ex)
                {
                    if (ct.IsCancellationRequested)
                        break;
                    _Daemon.Logs.Warning(ex, "Ecoute des déclencheurs de la base interrompue");
                    ct.WaitHandle.WaitOne(RetryDelay);
                }
            }
        }

        void Listen(CancellationToken ct)
        {
            var received = new List<string>();
            using (NpgsqlConnection connection = StringSQL.CreateConnection(_Daemon.SqlPool.DbURL))
            {
                connection.Notification += (sender, e) =>
                {
                    if (e.Channel == Channel)
                        received.Add(e.Payload);
                };
                connection.Open();
                Execute(connection, "LISTEN " + Channel);
                _InstallNeeded = true;
                while (!ct.IsCancellationRequested)
                {
                    if (_InstallNeeded)
                    {
                        _InstallNeeded = false;
                        Install(connection);
                    }
                    connection.Wait(WaitStep);
                    if (received.Count == 0)
                        continue;
                    while (received.Count < BatchMax && connection.Wait(BatchGap))
                    {
                    }
                    var batch = received.ToList();
                    received.Clear();
                    Dispatch(batch);
                }
            }
        }

        /// <summary>
        /// Pose les fonctions des déclencheurs, puis les déclencheurs qui manquent sur les tables
        /// existantes.
        /// </summary>
        void Install(NpgsqlConnection connection)
        {
            bool allTables;
            HashSet<string> rowTables;
            lock (_Sync)
            {
                allTables = _DbHandlers.Count > 0;
                rowTables = new HashSet<string>(_RowTables, StringComparer.OrdinalIgnoreCase);
            }
            using (var tt = _Daemon.CreateTraitment(LString.From("Pose des déclencheurs de la base"), "triggers"))
            {
                try
                {
                    Execute(connection, RowFunctionSql);
                    Execute(connection, StatementFunctionSql);
                    var tables = new List<Tuple<string, bool, bool>>();
                    using (var command = new NpgsqlCommand(
                        "SELECT c.relname, " +
                        "EXISTS (SELECT 1 FROM pg_trigger t WHERE t.tgrelid = c.oid AND t.tgname = @row), " +
                        "EXISTS (SELECT 1 FROM pg_trigger t WHERE t.tgrelid = c.oid AND t.tgname = @statement) " +
                        "FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
                        "WHERE c.relkind = 'r' AND n.nspname = current_schema()", connection))
                    {
                        command.Parameters.AddWithValue("row", RowTrigger);
                        command.Parameters.AddWithValue("statement", StatementTrigger);
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                                tables.Add(Tuple.Create(reader.GetString(0), reader.GetBoolean(1), reader.GetBoolean(2)));
                    }
                    foreach (var table in tables)
                    {
                        string name = "\"" + table.Item1.Replace("\"", "\"\"") + "\"";
                        try
                        {
                            if (allTables && !table.Item3)
                                Execute(connection, $"CREATE TRIGGER {StatementTrigger} AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON {name} FOR EACH STATEMENT EXECUTE PROCEDURE {StatementTrigger}()");
                            if (rowTables.Contains(table.Item1) && !table.Item2)
                                Execute(connection, $"CREATE TRIGGER {RowTrigger} AFTER INSERT OR UPDATE OR DELETE ON {name} FOR EACH ROW EXECUTE PROCEDURE {RowTrigger}()");
                        }
                        catch (DbException ex)
                        {
                            tt.Logs.Warning(ex, "Impossible de poser le déclencheur de la table «{0}»", table.Item1);
                        }
                    }
                }
                catch (DbException ex)
                {
                    tt.Logs.Error(ex, "Impossible de poser les déclencheurs de la base");
                }
            }
        }

        /// <summary>
        /// Remet un lot de notifications aux gestionnaires, dans un contexte du service : d'abord
        /// à ceux de la base, puis à ceux de chaque table touchée (ligne modifiée ou table vidée).
        /// </summary>
        void Dispatch(List<string> payloads)
        {
            var tables = new List<string>();
            var modifications = new List<TriggerModification>();
            var truncated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var payload in payloads)
            {
                JObject notice;
                using (var reader = new JsonTextReader(new StringReader(payload)) { DateParseHandling = DateParseHandling.None })
                    notice = JObject.Load(reader);
                string table = (string)notice["t"];
                Modification type = ParseOperation((string)notice["o"]);
                tables.Add(table);
                if ((string)notice["k"] == "r")
                {
                    var row = (notice["r"] as JObject)?.Properties().Select(p => new KeyValuePair<string, string>(p.Name, (string)p.Value));
                    var changed = (notice["c"] as JArray)?.Select(c => (string)c);
                    modifications.Add(new TriggerModification(table, type, row, changed));
                }
                else if (type == Modification.TRUNCATE)
                    truncated.Add(table);
            }

            Action<DbTriggerEventArgs>[] dbHandlers;
            Dictionary<string, Action<TableTriggerEventArgs>[]> tableHandlers;
            lock (_Sync)
            {
                dbHandlers = _DbHandlers.ToArray();
                tableHandlers = _TableHandlers.ToDictionary(h => h.Key, h => h.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
            }

            using (var tt = _Daemon.CreateTraitment(LString.From("Déclencheurs de la base"), "triggers"))
            {
                DbConnection connection;
                try
                {
                    connection = _Daemon.SqlPool.GetConnection(tt);
                }
                catch (Exception ex)
                {
                    tt.Logs.Warning(ex, "Modifications de la base non traitées (tables {0})", string.Join(", ", tables.Distinct()));
                    return;
                }
                try
                {
                    using (var ctx = new ContexteReplicateur(tt, _Daemon.CreateEnvironment(), connection))
                    {
                        var args = new DbTriggerEventArgs(ctx, new TriggerTables(tables), modifications);
                        tt.Logs.Debug("Modifications de la base : {0}", string.Join(", ", args.Tables));
                        foreach (var handler in dbHandlers)
                            Call(tt, () => handler(args));
                        foreach (string table in args.Tables)
                        {
                            if (!tableHandlers.TryGetValue(table, out var handlers))
                                continue;
                            var tableModifications = modifications.Where(m => string.Equals(m.Table, table, StringComparison.OrdinalIgnoreCase)).ToList();
                            if (tableModifications.Count == 0 && !truncated.Contains(table))
                                continue;
                            Modification type = truncated.Contains(table) ? Modification.TRUNCATE : 0;
                            foreach (var modification in tableModifications)
                                type |= modification.TypeModification;
                            var tableArgs = new TableTriggerEventArgs(ctx, table, type, tableModifications);
                            foreach (var handler in handlers)
                                Call(tt, () => handler(tableArgs));
                        }
                    }
                }
                finally
                {
                    _Daemon.SqlPool.Delock(connection);
                }
            }
        }

        static void Call(ProgressTraitment tt, Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                tt.Logs.Error(ex, "Erreur d'un déclencheur de la base");
            }
        }

        static Modification ParseOperation(string operation)
        {
            switch (operation)
            {
                case "INSERT":
                    return Modification.INSERT;
                case "UPDATE":
                    return Modification.UPDATE;
                case "DELETE":
                    return Modification.DELETE;
                default:
                    return Modification.TRUNCATE;
            }
        }

        static void Execute(NpgsqlConnection connection, string sql)
        {
            using (var command = new NpgsqlCommand(sql, connection))
                command.ExecuteNonQuery();
        }
    }
}
