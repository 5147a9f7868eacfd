/*
 * Tests SqlConnectionsPool and SQLDirectReader against a throwaway PostgreSQL database made from
 * the service's system table scripts. Each test builds its own pool from the fixture's URL, capped
 * by maxConnections, and closes all of its connections in finally, so no test leaves sessions open
 * on the shared database. The assembly-wide attribute turns off parallel runs for every test class
 * in this assembly.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

// The daemons, the business-object schema pool and the WinForms tests share static state: the
// test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepDaemon.Tests
{
    public class P042_RepGestionSQLTests : IClassFixture<P042_RepGestionSQLTests.Database>
    {
        /// <summary>
        /// A database of its own on the server named by PGHOST, PGPORT and PGUSER, made from the
        /// system tables the service ships (baseSOS.sql, BaseModifs.UPPERs.sql), dropped at the end.
        /// </summary>
        public class Database : IDisposable
        {
            /// <summary>
            /// A GUID in "N" format has no dashes, so the name can be used unquoted in CREATE
            /// DATABASE and DROP DATABASE.
            /// </summary>
            public readonly string Name = "repdaemon_test_" + Guid.NewGuid().ToString("N");

            public Database()
            {
                using (var conn = Open("postgres"))
                    Execute(conn, "CREATE DATABASE " + Name);
                // baseSOS.sql runs first, then BaseModifs.UPPERs.sql over the tables it created.
                Execute(Resource("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
                Execute(Resource("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.BaseModifs.UPPERs.sql"));
            }

            public VNWURL Url
            {
                // A new VNWURL is built on each read, so Open can change Path on its copy without
                // touching the one a pool holds.
                get
                {
                    var url = new VNWURL();
                    url.Protocol = "postgres";
                    url.Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
                    url.Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
                    url.User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
                    url.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "";
                    url.Path = Name;
                    return url;
                }
            }

            public SqlConnectionsPool CreatePool(int maxConnections = 1)
            {
                // Each pool is separate from the others but connects to the same database.
                return new SqlConnectionsPool { DbURL = Url, MaxConcurrentConnect = maxConnections };
            }

            public void Execute(string sql)
            {
                using (var conn = Open(Name))
                    Execute(conn, sql);
            }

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

            private static string Resource(string name)
            {
                using (var reader = new StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream(name)))
                    return reader.ReadToEnd();
            }

            public void Dispose()
            {
                using (var conn = Open("postgres"))
                    Execute(conn, "DROP DATABASE " + Name + " WITH (FORCE)");
            }
        }

        private readonly Database _Db;

        public P042_RepGestionSQLTests(Database db)
        {
            _Db = db;
        }

        [Fact]
        public void PoolHandsConnectionsOutAndTakesThemBack()
        {
            var pool = _Db.CreatePool(2);
            var tt = new ProgressTraitment();
            try
            {
                DbConnection first = pool.GetConnection(tt);
                DbConnection second = pool.GetConnection(tt);
                Assert.NotSame(first, second);
                Assert.Equal(ConnectionState.Open, second.State);
                // Two connections from a pool of 2 are distinct objects and both count as used.
                Assert.Equal(2, pool.NbUsedConnections);

                pool.Delock(second);
                Assert.Equal(1, pool.NbUsedConnections);
                // The connection given back last is handed out again, without a third one.
                Assert.Same(second, pool.GetConnection(tt));
                Assert.Equal(2, pool.NbActiveConnections);
            }
            finally
            {
                pool.CloseConnections(tt);
            }
        }

        [Fact]
        public void PoolReadsServerVersionAndSchemaOnFirstConnection()
        {
            var pool = _Db.CreatePool();
            var tt = new ProgressTraitment();
            try
            {
                // The first connection reads the server version and the schema, which the
                // assertions below then query.
                pool.Delock(pool.GetConnection(tt));
                Assert.True(pool.VersionSGBDM.Major >= 9);

                InfoTable magasin = pool.BaseSchema.ReturnObject("magasin");
                Assert.Equal(TypeTable.Table, magasin.TypeTable);
                Assert.Equal(0, magasin.Champs.ReturnPos("no_magasin"));
                Assert.True(magasin.Index.ReturnPos("magasin_pkey") >= 0);
                // 50 is the length that the scripts give to magasin.nom.
                Assert.Equal(50, pool.BaseSchema.TailleTextField("magasin", "nom"));
            }
            finally
            {
                pool.CloseConnections(tt);
            }
        }

        [Fact]
        public async Task ExclusiveMaintenanceLockKeepsOtherThreadsOutUntilReleased()
        {
            var pool = _Db.CreatePool(2);
            var tt = new ProgressTraitment();
            try
            {
                DbConnection kept = pool.GetConnection(tt);
                DbConnection other = pool.GetConnection(tt);
                // other is given back idle so the exclusive lock below can act on it.
                pool.Delock(other);

                SqlAccessLockContext lockContext = pool.ObtainExclusiveAccess(tt, kept, SqlMaintenanceOperation.Check, "test");
                Assert.Equal(SqlMaintenanceOperation.Check, pool.ExclusiveLockReason);
                // Taking the lock closes the idle connection, so only kept stays open.
                Assert.Equal(ConnectionState.Closed, other.State);
                // Waited on synchronously: the lock belongs to this thread, which must not run the
                // pool's task.
                Assert.Throws<TimeoutException>(() => pool.GetConnectionAsync(new ProgressTraitment(), 1500).GetAwaiter().GetResult());

                pool.ReleaseExclusiveAccess(lockContext);
                Assert.Equal(SqlMaintenanceOperation.None, pool.ExclusiveLockReason);
                // Once released, a connection is obtained on another thread within 5 s and given
                // back straight away.
                await Task.Run(() => pool.Delock(pool.GetConnection(new ProgressTraitment(), 5000)));
            }
            finally
            {
                pool.CloseConnections(tt);
            }
        }

        [Fact]
        public void DirectReaderRunsInstructionsAndPassesRowsToTheTraitment()
        {
            var pool = _Db.CreatePool();
            var tt = new ProgressTraitment();
            try
            {
                DbConnection conn = pool.GetConnection(tt);
                // TestConnector must report the connection as usable before the rows are written.
                Assert.True(pool.TestConnector(tt, conn));
                // The second call goes through ON CONFLICT and changes the version.
                pool.ForceRemiseAJour(tt, conn, "magasin", 1.5m);
                pool.ForceRemiseAJour(tt, conn, "magasin", 2.25m);
                pool.Delock(conn);

                string version = null, missing = "?";
                // The second column is a typed NULL, so the handler below can check how a NULL
                // value is read.
                var reader = new SQLDirectReader(pool, "SELECT version, NULL::text FROM tableversion WHERE nomtable = 'magasin'");
                reader.DatasTraitment += (r, result) =>
                {
                    Assert.True(result.DataReader.Read());
                    version = result.DataReader.GetString(0);
                    missing = result.DataReader.GetString(1);
                    Assert.False(result.DataReader.Read());
                };
                reader.Execute(tt);
                // The version 2.25 is read back as the text "2.250000", from the second call; the
                // NULL column is expected to give null through GetString.
                Assert.Equal("2.250000", version);
                Assert.Null(missing);
                // The reader gave its connection back to the pool once Execute returned.
                Assert.Equal(0, pool.NbUsedConnections);
            }
            finally
            {
                pool.CloseConnections(tt);
            }
        }
    }
}
