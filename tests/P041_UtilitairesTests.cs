using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using IOLicence;
using LoadResources;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepClient;
using RepClient.RepMessaging;
using RepClient.Utilitaires;
using RepCommon;
using RepDaemon.Utilitaires;
using RepGestionBase;
using RepGestionSQL;
using Stubs.LicenceServer;
using Stubs.UpdateServer;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Backup and restore through pg_dump/psql, update check against the release server's
    /// stand-in. A database of their own on the server named by PGHOST, PGPORT and PGUSER.
    /// </summary>
    public class P041_UtilitairesTests : IDisposable
    {
        const string PgBin = "/usr/lib/postgresql/15/bin/";

        private readonly string _Zone = Path.Combine(Path.GetTempPath(), "p041u-" + Guid.NewGuid().ToString("N"));
        private readonly string _Source = "p041_src_" + Guid.NewGuid().ToString("N");
        private readonly string _Target = "p041_dst_" + Guid.NewGuid().ToString("N");

        public P041_UtilitairesTests()
        {
            Directory.CreateDirectory(_Zone);
            foreach (var name in new[] { _Source, _Target })
            {
                Execute("postgres", "CREATE DATABASE " + name);
                using (var reader = new StreamReader(typeof(SqlConnectionsPool).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql")))
                    Execute(name, reader.ReadToEnd());
            }
            Execute(_Source, "CREATE TABLE essai (no_essai BIGINT PRIMARY KEY, libelle VARCHAR(50)); INSERT INTO essai VALUES (16385, 'veste'), (32769, 'pantalon')");
        }

        private static VNWURL Url(string database)
        {
            return new VNWURL
            {
                Protocol = "postgres",
                Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1",
                Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432"),
                User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres",
                Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "",
                Path = database,
            };
        }

        private static NpgsqlConnection Open(string database)
        {
            var conn = StringSQL.CreateConnection(Url(database));
            conn.Open();
            return conn;
        }

        private static void Execute(string database, string sql)
        {
            using (var conn = Open(database))
            using (var command = new NpgsqlCommand(sql, conn))
                command.ExecuteNonQuery();
        }

        private static object Scalar(string database, string sql)
        {
            using (var conn = Open(database))
            using (var command = new NpgsqlCommand(sql, conn))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// The service on a base, its zone in a folder of its own, the PostgreSQL client programs
        /// of the machine.
        /// </summary>
        private RepDaemon Daemon(string database, string zone)
        {
            Directory.CreateDirectory(zone);
            var config = new RepConfig();
            config.SQLServerURL = Url(database);
            config.ZonePath = zone + Path.DirectorySeparatorChar;
            config.BddSaveUtilities = PgBin;
            var daemon = new RepDaemon(null, config);
            // As the service's start sets it from the configuration.
            daemon.SqlPool.DbURL = config.SQLServerURL;
            // The licence check refuses here: what a successful LoadLicence leaves is set as it sets
            // it (keeper of NUR 5, installed), not authorised.
            typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(daemon, new IOLicenceKeeper(daemon.Licence, 5));
            typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(daemon, true);
            return daemon;
        }

        /// <summary>
        /// A backup of the base, made as the backup job makes it (the service's own connection).
        /// </summary>
        private string Backup(RepDaemon daemon)
        {
            var file = Path.Combine(_Zone, "backup.polaris.sav");
            var tt = daemon.CreateTraitment(LString.From("test"));
            using (var conn = Open(_Source))
            {
                daemon.SqlPool.ReloadSchema(conn);
                using (var ctx = new ContexteReplicateur(tt, daemon.CreateEnvironment(), conn))
                {
                    // The replication map the first connection to the base builds.
                    daemon.LocalReplicationMap = RepGestionBase.Replication.Utilities.RepMap.BuildFromBase(ctx);
                    Assert.Equal(file, SauvegardeBdd.PourSauvegarde(SauvegardeConfig.PostgreData).CreerSauvegarde(ctx, file));
                }
            }
            return file;
        }

        /// <summary>
        /// The file goes where a restore command leaves it (RestoreBdd.Restore), then the service's
        /// first connection to its base restores it before anything else.
        /// </summary>
        private string Restore(RepDaemon daemon, string file)
        {
            var staged = daemon.Config.ZonePath + "bdd-restore-file-" + daemon.Environment.LicenceID + "-" + daemon.Environment.NUR;
            File.Copy(file, staged);
            File.WriteAllText(staged + ".properties", "restore-type = Standard\n");
            try
            {
                daemon.SqlPool.Delock(daemon.SqlPool.GetConnection(daemon.CreateTraitment(LString.From("test"))));
            }
            catch (Exception)
            {
                // An unlicensed service refuses the connection once the restore step has run.
            }
            return staged;
        }

        [Fact]
        public void ABackupOfTheBaseIsRestoredIntoAnotherBase()
        {
            var file = Backup(Daemon(_Source, Path.Combine(_Zone, "src")));
            using (var zip = new ZipFile(file))
                Assert.NotNull(zip.GetEntry("0-full.sql"));

            var staged = Restore(Daemon(_Target, Path.Combine(_Zone, "dst")), file);

            Assert.Equal("pantalon", Scalar(_Target, "SELECT libelle FROM essai WHERE no_essai = 32769"));
            Assert.False(File.Exists(staged));
        }

        [Fact]
        public void AnAlteredBackupIsRefusedAndDeletedBeforeTheBaseIsTouched()
        {
            var file = Backup(Daemon(_Source, Path.Combine(_Zone, "src")));
            var altered = Path.Combine(_Zone, "altered.polaris.sav");
            using (var input = new ZipInputStream(File.OpenRead(file)))
            using (var output = new ZipOutputStream(File.Create(altered)))
            {
                ZipEntry entry;
                // The data is altered and the signature, which would no longer match, left out.
                while ((entry = input.GetNextEntry()) != null)
                {
                    if (entry.Name == TemplateObjet.SignedZipOutputStream.SignatureEntryName)
                        continue;
                    output.PutNextEntry(new ZipEntry(entry.Name));
                    if (entry.Name == "0-full.sql")
                    {
                        var sql = new StreamReader(input).ReadToEnd().Replace("pantalon", "chemise!");
                        var bytes = System.Text.Encoding.UTF8.GetBytes(sql);
                        output.Write(bytes, 0, bytes.Length);
                    }
                    else
                        input.CopyTo(output);
                }
            }

            var staged = Restore(Daemon(_Target, Path.Combine(_Zone, "dst")), altered);

            Assert.False(File.Exists(staged));
            // The target keeps its own tables: the source's essai never came in.
            Assert.Equal(0L, Scalar(_Target, "SELECT COUNT(*) FROM pg_tables WHERE tablename = 'essai'"));
            Assert.Equal(1L, Scalar(_Target, "SELECT COUNT(*) FROM pg_tables WHERE tablename = 'tableversion'"));
        }

        /// <summary>
        /// The signature of a folder dump, written once pg_dump has ended: a file that stays
        /// locked to the end is given up and the signing fails instead of waiting for it.
        /// </summary>
        [Fact]
        public void SigningADumpFolderWithAFileLockedToTheEndFailsInsteadOfWaiting()
        {
            var folder = Path.Combine(_Zone, "dump");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "toc.dat"), "toc");
            var locked = File.Open(Path.Combine(folder, "3001.dat"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            try
            {
                var type = typeof(SauvegardeBdd).Assembly.GetType("RepDaemon.Utilitaires.ControleSavThread");
                var savCtrl = Activator.CreateInstance(type, true);
                type.GetMethod("RunHash").Invoke(savCtrl, new object[] { folder });
                var signing = System.Threading.Tasks.Task.Run(() => type.GetMethod("StopHashWait").Invoke(savCtrl, null));

                Assert.Equal(0, System.Threading.Tasks.Task.WaitAny(new[] { signing }, TimeSpan.FromSeconds(60)));
                Assert.True(signing.IsFaulted);
            }
            finally
            {
                locked.Dispose();
            }
        }

        /// <summary>
        /// The service's update search (command SEARCHFORUPDATE, cron SearchUpdate) against the
        /// release server's stand-in: the newest release of the branch, its notes, and its package
        /// downloaded into the zone's updates folder, where the installer takes it.
        /// </summary>
        [Fact]
        public void TheUpdateSearchStagesTheNewestReleaseOfTheBranchWithItsNotes()
        {
            var packages = Path.Combine(_Zone, "releases");
            Directory.CreateDirectory(packages);
            foreach (var version in new[] { "0.9.2", "0.10.1", "1.0.0" })
                File.WriteAllText(Path.Combine(packages, "polaris_" + version + ".zip"), version);
            File.WriteAllText(Path.Combine(packages, "polaris_0.10.1.zip.ChangeLog"),
                new PolarisUpdateDescription { Version = "0.10.1", Title = "Sauvegardes", Fix = new[] { new PolarisUpdateFix { NoFix = "412" } } }.ToXml());
            var daemon = Daemon(_Source, Path.Combine(_Zone, "svc"));
            // The zone folder that the service's start makes.
            Directory.CreateDirectory(daemon.Config.ZonePath + "updates");

            var saved = UpdateGrabber.ServerURL;
            using (var server = new UpdateServerStandIn(packages))
            {
                UpdateGrabber.ServerURL = server.Url;
                try
                {
                    var update = Assert.Single(daemon.SearchUpdates(daemon.CreateTraitment(LString.From("test")), true).Updates);
                    Assert.Equal("Sauvegardes", update.Title);
                    Assert.Equal("412", update.Fix.Single().NoFix);
                    Assert.Equal("0.10.1", File.ReadAllText(daemon.Config.ZonePath + "updates" + Path.DirectorySeparatorChar + "polaris_0.10.1.zip"));
                }
                finally
                {
                    UpdateGrabber.ServerURL = saved;
                }
            }
        }

        public void Dispose()
        {
            foreach (var name in new[] { _Source, _Target })
                Execute("postgres", "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
            Directory.Delete(_Zone, true);
        }
    }
    /// <summary>
    /// Backup and update check over a running service: the base a child service downloads (BddSyncBuilder),
    /// the licence usage signal.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_ServiceUtilitairesTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_ServiceUtilitairesTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// Two stores, each with its child service filtered by store and its group, and a stock
        /// table below magasin: the archive of the first child holds the stock of store 1 only.
        /// </summary>
        [Fact]
        public void TheArchiveOfAChildHoldsOnlyTheStockOfItsStores()
        {
            string filtered = new RepRemoteConfig { RepFiltreMagasin = true }.ToXml().Replace("'", "''");
            _Service.Scalar("CREATE TABLE stock (no_stock BIGINT PRIMARY KEY, no_magasin BIGINT NOT NULL REFERENCES magasin, qte INTEGER)"
                + ";INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (2, 2, 'Outlet'); INSERT INTO stock VALUES (101, 1, 11), (102, 2, 22)"
                + ";INSERT INTO groupe_magasins (no_groupe_magasins, libelle) VALUES (41, 'Boutique'), (42, 'Outlet')"
                + ";INSERT INTO magasin_groupe (no_magasin_groupe, no_groupe_magasins, no_magasin) VALUES (51, 41, 1), (52, 42, 2)"
                + ";INSERT INTO rep_replicateur (no_rep_replicateur, no_replicateur_maitre, no_magasin, repconf, no_groupe_magasins, no_groupe_magasins_cli) VALUES (32773, 16389, 1, '"
                + filtered + "', 41, 41), (49157, 16389, 2, '" + filtered + "', 42, 42)");
            var daemon = _Service.Daemon;
            daemon.Config.BddSaveUtilities = "/usr/lib/postgresql/15/bin/";
            var builder = new BddSyncBuilder(daemon);
            string file = null;
            using (var ctx = daemon.CreateContext(daemon.CreateTraitment(LString.From("test")), null))
            {
                daemon.SqlPool.ReloadSchema(ctx.SqlConnection);
                Assert.Null(builder.GetArchiveFilename(ctx, 32773, true).Result);
                Assert.True(SpinWait.SpinUntil(() => (file = builder.GetArchiveFilename(ctx, 32773).Result) != null, 120000));
            }
            using (var zip = new ZipFile(file))
            {
                var names = zip.Cast<ZipEntry>().Select(e => e.Name).ToList();
                Assert.DoesNotContain(names, n => n.EndsWith("-stock-42.sql"));
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(names.Single(n => n.EndsWith("-stock-41.sql"))))))
                {
                    var stock = reader.ReadToEnd();
                    Assert.Contains("101\t1\t11", stock);
                    Assert.DoesNotContain("102\t2\t22", stock);
                }
            }
        }

        /// <summary>
        /// The licence server (its stand-in, which always refuses) answers the usage signal with
        /// Disallow: the service marks its licence disallowed and goes on answering its links.
        /// </summary>
        [Fact]
        public void TheRefusedLicenceSignalIsRecordedAndTheServiceGoesOn()
        {
            var url = typeof(RepDaemon).Assembly.GetType("RepDaemon.Utilitaires.MagLicenceExchanger").GetField("ServerURL");
            var saved = url.GetValue(null);
            using (var server = new LicenceServerStandIn())
            {
                url.SetValue(null, server.Url);
                try
                {
                    _Service.Daemon.SignalUsing(new TemplateObjet.ProgressTraitment());
                    Assert.True(server.Calls > 0);
                    Assert.True(_Service.Daemon.LicenceDisallowed);
                    // The service still answers: it refuses logins (code 500) while disallowed.
                    using (var link = new P041_CommandsTests.Link(_Service))
                    {
                        link.Q("HELLO", "3");
                        link.Q("USER", "admin");
                        Assert.Equal(RepProtocol.EXCEPTION_RAISED, link.Q("PASS", "with_enable_maintenance_mode plaintext secret").AnswerCode);
                    }
                }
                finally
                {
                    url.SetValue(null, saved);
                    _Service.Daemon.LicenceDisallowed = false;
                }
            }
        }
    }
}
