/*
 * Runs a replication daemon against a throwaway PostgreSQL database. The nested fixture creates
 * the database once for the test class, fills it from the embedded system-table script plus an
 * essai table, and drops it on dispose. Every test shares that database. TestDaemon records the
 * order in which the lifecycle hooks fire and points its connection pool at the fixture. The tests
 * check the hook order, that contexts get connections only while the daemon runs, that internal
 * values reach a second daemon only through the base, and that inserts into a registered table
 * come back as trigger events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using LoadResources;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using Xunit;

namespace RepDaemon.Tests
{
    public class P061_ReplicationDaemonTests : IClassFixture<P061_ReplicationDaemonTests.Database>
    {
        /// <summary>
        /// A database of its own on the server named by PGHOST, PGPORT and PGUSER, made from the
        /// system tables the service ships (baseSOS.sql) and a table for the triggers, dropped at
        /// the end.
        /// </summary>
        public class Database : IDisposable
        {
            /// <summary>
            /// The "N" format gives 32 lowercase hex digits with no hyphens. The name can therefore
            /// be pasted unquoted into CREATE and DROP, and PostgreSQL's lowercase folding leaves
            /// it unchanged for later connections.
            /// </summary>
            public readonly string Name = "repdaemon_test_" + Guid.NewGuid().ToString("N");

            public Database()
            {
                // The maintenance database is used because the test database does not exist yet.
                // ExecuteNonQuery runs outside any transaction, which CREATE DATABASE requires.
                using (var conn = Open("postgres"))
                    Execute(conn, "CREATE DATABASE " + Name);
                // If the resource name does not match, GetManifestResourceStream returns null, the
                // StreamReader constructor throws, and the whole fixture fails before any test
                // runs.
                using (var reader = new StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql")))
                    Execute(reader.ReadToEnd());
                // This is the table the trigger test registers and inserts into. It must exist
                // before any daemon starts.
                Execute("CREATE TABLE essai (no_essai BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50))");
            }

            /// <summary>
            /// A new VNWURL is built on every read, so Open can overwrite Path on its copy without
            /// changing what other callers get.
            /// </summary>
            public VNWURL Url
            {
                get
                {
                    var url = new VNWURL();
                    url.Protocol = "postgres";
                    url.Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
                    // ushort.Parse throws if PGPORT is set to anything that is not a number from 0
                    // to 65535.
                    url.Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
                    url.User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
                    url.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "";
                    url.Path = Name;
                    return url;
                }
            }

            public void Execute(string sql)
            {
                using (var conn = Open(Name))
                    Execute(conn, sql);
            }

            /// <summary>
            /// The returned connection is already open and belongs to the caller, who must dispose
            /// it.
            /// </summary>
            private NpgsqlConnection Open(string database)
            {
                var url = Url;
                url.Path = database;
                var conn = StringSQL.CreateConnection(url);
                conn.Open();
                return conn;
            }

            private static void Execute(NpgsqlConnection conn, string sql)
            {
                using (var command = new NpgsqlCommand(sql, conn))
                    command.ExecuteNonQuery();
            }

            /// <summary>
            /// FORCE ends sessions still attached to the database, such as pooled connections a
            /// daemon left behind. Without it the drop would fail while they remain.
            /// </summary>
            public void Dispose()
            {
                using (var conn = Open("postgres"))
                    Execute(conn, "DROP DATABASE " + Name + " WITH (FORCE)");
            }
        }

        /// <summary>
        /// A service as RepDaemon is one: it says when its steps run, and works on the test base.
        /// </summary>
        class TestDaemon : ReplicationDaemon
        {
            /// <summary>
            /// Each hook appends its name before delegating to the base, so the list shows the
            /// order in which the hooks were entered.
            /// </summary>
            public readonly List<string> Steps = new List<string>();

            public TestDaemon(VNWURL url) : base(null)
            {
                // Overriding the pool's URL here sends every connection the daemon makes to the
                // fixture database.
                SqlPool.DbURL = url;
            }

            protected override bool OnStart()
            {
                Steps.Add("OnStart");
                return base.OnStart();
            }

            protected override void OnStarted()
            {
                Steps.Add("OnStarted");
                base.OnStarted();
            }

            protected override bool OnStop()
            {
                Steps.Add("OnStop");
                return base.OnStop();
            }
        }

        /// <summary>
        /// xUnit builds the fixture once per test class and passes the same instance to every test,
        /// so rows written by one test stay visible to the others.
        /// </summary>
        private readonly Database _Db;

        public P061_ReplicationDaemonTests(Database db)
        {
            _Db = db;
        }

        [Fact]
        public void StartRunsOnStartThenOnStartedAndStopRunsOnStop()
        {
            var daemon = new TestDaemon(_Db.Url);
            Assert.True(daemon.Start());
            daemon.Stop();
            // Comparing the exact sequence also fails if a hook ran twice or out of order.
            Assert.Equal(new[] { "OnStart", "OnStarted", "OnStop" }, daemon.Steps);
        }

        [Fact]
        public void ContextsTakeConnectionsFromThePoolUntilTheServiceStops()
        {
            var daemon = new TestDaemon(_Db.Url);
            daemon.Start();
            // The using disposes the context before Stop, so the connection is handed back first.
            using (var ctx = daemon.CreateContext(daemon.CreateTraitment(LString.From("test"))))
                Assert.Equal(ConnectionState.Open, ctx.SqlConnection.State);
            daemon.Stop();
            // Any exception passes: the only requirement is that the pool gives out no connection
            // once the service has stopped.
            Assert.ThrowsAny<Exception>(() => daemon.SqlPool.GetConnection(daemon.CreateTraitment(LString.From("test"))));
        }

        [Fact]
        public async Task InternalValuesAreWrittenToTheBaseAndReadBack()
        {
            // Two daemons on one base: the writer's value can reach the reader only through the
            // table, not through shared memory.
            var writer = new TestDaemon(_Db.Url);
            var reader = new TestDaemon(_Db.Url);
            writer.Start();
            reader.Start();
            try
            {
                using (var ctx = writer.CreateContext(writer.CreateTraitment(LString.From("test"))))
                    writer.SetInternalValue(ctx, InternalDataTypes.TagBoot, "need-download");
                Assert.Equal("need-download", writer.GetInternalValue(InternalDataTypes.TagBoot));

                // The reader has not loaded anything yet, so it still answers with the empty
                // value.
                Assert.Equal("", reader.GetInternalValue(InternalDataTypes.TagBoot));
                using (var ctx = reader.CreateContext(reader.CreateTraitment(LString.From("test"))))
                    await reader.InitInternalValuesAsync(ctx);
                Assert.Equal("need-download", reader.GetInternalValue(InternalDataTypes.TagBoot));
                // Passing "0" as the default makes this hold whether BDDNUR is absent or stored as
                // "0".
                Assert.Equal("0", reader.GetInternalValue(InternalDataTypes.BDDNUR, "0"));
            }
            finally
            {
                // Both daemons are stopped even after a failure, so their pools release
                // connections before the fixture drops the base.
                writer.Stop();
                reader.Stop();
            }
        }

        [Fact]
        public void RowsWrittenToARegisteredTableReachItsTriggerThroughNotify()
        {
            // The collection carries events from the thread that raises them to the test thread.
            // TryTake waits for them there.
            var received = new BlockingCollection<TableTriggerEventArgs>();
            var daemon = new TestDaemon(_Db.Url);
            // The trigger is registered before Start.
            daemon.RegisterTableTrigger("essai", args => received.Add(args));
            daemon.Start();
            try
            {
                // The first connection of the pool lets the triggers be set and listened to.
                using (var ctx = daemon.CreateContext(daemon.CreateTraitment(LString.From("test"))))
                    ctx.AssureSqlConnection();

                TableTriggerEventArgs args = null;
                // Up to 30 inserts with keys 1 to 30, each followed by a wait of at most 1000 ms.
                // The loop stops at the first event, so it waits at most about 30 seconds.
                for (int no = 1; no <= 30 && args == null; no++)
                {
                    _Db.Execute($"INSERT INTO essai (no_essai, libelle) VALUES ({no}, 'pull {no}')");
                    received.TryTake(out args, 1000);
                }

                Assert.NotNull(args);
                Assert.Equal("essai", args.Table);
                Assert.Equal(Modification.INSERT, args.TypeModification);
                // Rows written before the listener caught up come in one batch.
                var rows = args.GetModifications();
                Assert.NotEmpty(rows);
                // Each libelle was written as "pull " plus the row's no_essai, so this requires
                // NoInterne to equal that key for every row in the batch.
                Assert.All(rows, row => Assert.Equal("pull " + row.NoInterne, row.GetField("libelle")));
            }
            finally
            {
                daemon.Stop();
            }
        }
    }
}
