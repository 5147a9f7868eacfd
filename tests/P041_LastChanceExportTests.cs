using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using EditionsSpec.Cron;
using IOLicence;
using IOLicence.Distribution;
using LoadResources;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using Npgsql;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepDaemon.Utilitaires;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The last-chance export of a child service (LastChanceExport): before its base is replaced
    /// by its parent's, the sales it made (rows of its NUR) are saved to zone/recoveries, and put
    /// back into the new base at the next connection.
    /// </summary>
    [Collection("RepMetier")]
    public class P041_LastChanceExportTests : IDisposable
    {
        readonly string _Old = "repdaemon_lce_" + Guid.NewGuid().ToString("N");
        readonly string _New = "repdaemon_lce_" + Guid.NewGuid().ToString("N");
        readonly string _Zone = Path.Combine(Path.GetTempPath(), "lce-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly RepDaemon _Daemon;

        /// <summary>
        /// Two bases made from baseSOS.sql and P041_Reports.sql: the child's own, with
        /// sales of its NUR (5) and of another service (7), and the one it downloads from its
        /// parent, without them. The child's daemon (not master) over the first, in the state a
        /// loaded licence leaves it (keeper, installed, authorised).
        /// </summary>
        public P041_LastChanceExportTests()
        {
            foreach (string db in new[] { _Old, _New })
            {
                Execute("postgres", "CREATE DATABASE " + db);
                Execute(db, Resource(typeof(SqlConnectionsPool).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
                Execute(db, Resource(typeof(P041_LastChanceExportTests).Assembly, "P041_Reports.sql"));
            }
            Execute(_Old, "INSERT INTO ligvte (no_ligvte, no_entvte, no_vendeur) VALUES (16389, 16389, NULL), (32773, 16389, 49157), (16391, 16391, 65541)");

            Directory.CreateDirectory(_Zone);
            var config = new RepConfig { ZonePath = _Zone, IsMasterRep = false, SQLServerURL = Url(_Old) };
            _Daemon = new RepDaemon(_Zone + "repdconf.xml", config);
            _Daemon.SqlPool.DbURL = Url(_Old);
            typeof(ReplicationDaemon).GetField("_environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Daemon, new IOLicenceKeeper(_Daemon.Licence, 5));
            typeof(ReplicationDaemon).GetField("_Installed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Daemon, true);
            _Daemon.LicenceAuthorized = true;
        }

        [Fact]
        public void SalesOfTheServiceAreSavedAndPutBackInTheNewBase()
        {
            var tt = new ProgressTraitment();
            var export = new LastChanceExport(_Daemon);
            string folder = _Zone + "recoveries" + Path.DirectorySeparatorChar + "on-error-test" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);

            // The sales export as LastChanceExport.Export runs it, its definition read as the
            // publisher's key would let it be read (that key is not present here).
            ExportCronArgs args;
            using (Stream definition = typeof(LastChanceExport).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.Exports.VTE.export.xml"))
                args = DistributionFile<ExportCronArgs>.ImportFromXml(definition, new RSACryptoServiceProvider[0]).Data;
            args.FTP_URL = VNWURL.FromString("file://" + folder);
            args.Compression = false;
            var cron = (Export)CronTache.CreateFromOperation("DataExport|EditionsSpec.Cron.Export");
            cron.Config = args.ToXml();
            cron.Flags = CronTabOptions.Seek;
            cron.AfterFilterCreated += (Export.FilterEventHandler)Delegate.CreateDelegate(typeof(Export.FilterEventHandler), export,
                typeof(LastChanceExport).GetMethod("cronExport_AfterFilterCreated", BindingFlags.NonPublic | BindingFlags.Instance));
            using (DbConnection old = Connect(_Old))
                Assert.Contains(": 2 ligne(s)", cron.Run(new ContexteReplicateur(tt, _Daemon.CreateEnvironment(), old), "system"));

            using (DbConnection renewed = Connect(_New))
                export.ExecutePendingImports(tt, renewed);

            Assert.Equal("16389 16389 -|32773 16389 49157", Execute(_New, "SELECT string_agg(no_ligvte || ' ' || no_entvte || ' ' || COALESCE(no_vendeur::text, '-'), '|' ORDER BY no_ligvte) FROM ligvte"));
            Assert.StartsWith("done-vte-", Path.GetFileName(Directory.GetFiles(folder).Single()));
        }

        [Fact]
        public void SalesExportIsRefusedWithoutThePublishersKey()
        {
            var export = new LastChanceExport(_Daemon);
            Assert.True(export.NeedExport());

            export.Export(new ProgressTraitment());

            string[] files = Directory.GetFiles(_Zone + "recoveries", "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            Assert.Contains(files, f => f.StartsWith("operations-"));
            Assert.DoesNotContain(files, f => f.StartsWith("vte"));
            using (Stream definition = typeof(LastChanceExport).Assembly.GetManifestResourceStream("RepDaemon.Utilitaires.Exports.VTE.export.xml"))
                Assert.Throws<LException>(() => DistributionFile<ExportCronArgs>.ImportFromStdAuthArchiveXml(definition));
        }

        static string Resource(Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }

        static VNWURL Url(string database)
        {
            var url = new VNWURL();
            url.Protocol = "postgres";
            url.Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
            url.Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
            url.User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
            url.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "";
            url.Path = database;
            return url;
        }

        static DbConnection Connect(string database)
        {
            var conn = StringSQL.CreateConnection(Url(database));
            conn.Open();
            return conn;
        }

        static object Execute(string database, string sql)
        {
            using (var conn = Connect(database))
            using (var command = new NpgsqlCommand(sql, (NpgsqlConnection)conn))
                return command.ExecuteScalar();
        }

        public void Dispose()
        {
            _Daemon.SqlPool.CloseConnections(new ProgressTraitment());
            foreach (string db in new[] { _Old, _New })
                Execute("postgres", "DROP DATABASE " + db + " WITH (FORCE)");
            Directory.Delete(_Zone, true);
        }
    }
}
