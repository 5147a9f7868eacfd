using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using IOLicence;
using LoadResources;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires;
using RepGestionBase;
using RepGestionSQL;
using Stubs.UpdateServer;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// J15 backup and restore through pg_dump/psql, J18 update check against the release server's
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
                Execute(name, "CREATE TABLE maxcodebarre (type VARCHAR(20) NOT NULL, max_code VARCHAR(20) NOT NULL)");
            }
            Execute(_Source, "DROP TABLE IF EXISTS article CASCADE; CREATE TABLE article (no_article BIGINT PRIMARY KEY, libelle VARCHAR(50)); INSERT INTO article VALUES (16385, 'veste'), (32769, 'pantalon')");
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

            Assert.Equal("pantalon", Scalar(_Target, "SELECT libelle FROM article WHERE no_article = 32769"));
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
            // The target keeps its own article table: the source's, with its libelle, never came in.
            Assert.Equal(0L, Scalar(_Target, "SELECT COUNT(*) FROM information_schema.columns WHERE table_name = 'article' AND column_name = 'libelle'"));
            Assert.Equal(1L, Scalar(_Target, "SELECT COUNT(*) FROM pg_tables WHERE tablename = 'tableversion'"));
        }

        [Fact]
        public void TheUpdateCheckFindsTheNewestReleaseOfTheBranchWithItsNotes()
        {
            var packages = Path.Combine(_Zone, "releases");
            Directory.CreateDirectory(packages);
            foreach (var version in new[] { "0.9.2", "0.10.1", "1.0.0" })
                File.WriteAllText(Path.Combine(packages, "polaris_" + version + ".zip"), version);
            File.WriteAllText(Path.Combine(packages, "polaris_0.10.1.zip.ChangeLog"),
                new PolarisUpdateDescription { Version = "0.10.1", Title = "Sauvegardes", Fix = new[] { new PolarisUpdateFix { NoFix = "412" } } }.ToXml());

            var saved = UpdateGrabber.ServerURL;
            using (var server = new UpdateServerStandIn(packages))
            {
                UpdateGrabber.ServerURL = server.Url;
                try
                {
                    var tt = new TemplateObjet.ProgressTraitment(LString.From("test"), null, logger.ULog.AppLog);
                    var grabber = new UpdateGrabber(tt, tt.Logs, new IOLicence.IOLicence());
                    var file = grabber.CheckUpdate(null);
                    Assert.Equal("polaris_0.10.1.zip", file);
                    var update = Assert.Single(grabber.GetUpdateInfo(null, new RepConfig(), file).Updates);
                    Assert.Equal("Sauvegardes", update.Title);
                    Assert.Equal("412", update.Fix.Single().NoFix);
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
}
