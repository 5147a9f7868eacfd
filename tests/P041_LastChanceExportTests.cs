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
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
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
    public class P041_LastChanceExportTests : IClassFixture<P041_LastChanceExportTests.Bases>, IDisposable
    {
        /// <summary>
        /// Two bases booted by the program: the child's own, with sales of its NUR (5) and of
        /// another service (7), and the one it downloads from its parent, without them (both
        /// hold the ticket and the salesperson that the service's sales refer to).
        /// </summary>
        public class Bases : IDisposable
        {
            public readonly P041_MiseAJourTests.BootedBase Old = new P041_MiseAJourTests.BootedBase();
            public readonly P041_MiseAJourTests.BootedBase New = new P041_MiseAJourTests.BootedBase();

            public Bases()
            {
                const string Tickets = "INSERT INTO vendeur (no_vendeur, code_vendeur) VALUES (49157, 1); INSERT INTO entvte (no_entvte) VALUES (16389);";
                Old.Scalar(Tickets + "INSERT INTO vendeur (no_vendeur, code_vendeur) VALUES (65541, 2); INSERT INTO entvte (no_entvte) VALUES (16391);"
                    + "INSERT INTO ligvte (no_ligvte, no_entvte, no_vendeur) VALUES (16389, 16389, NULL), (32773, 16389, 49157), (16391, 16391, 65541)");
                New.Scalar(Tickets);
            }

            public void Dispose()
            {
                Old.Dispose();
                New.Dispose();
            }
        }

        readonly Bases _Bases;
        readonly string _Zone = Path.Combine(Path.GetTempPath(), "lce-zone-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly RepDaemon _Daemon;

        /// <summary>
        /// The child's daemon (not master) over its own base, in the state a loaded licence leaves
        /// it (keeper, installed, authorised).
        /// </summary>
        public P041_LastChanceExportTests(Bases bases)
        {
            _Bases = bases;
            Directory.CreateDirectory(_Zone);
            var config = new RepConfig { ZonePath = _Zone, IsMasterRep = false, SQLServerURL = Url(_Bases.Old.DbName) };
            _Daemon = new RepDaemon(_Zone + "repdconf.xml", config);
            _Daemon.SqlPool.DbURL = Url(_Bases.Old.DbName);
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
            using (DbConnection old = Connect(_Bases.Old.DbName))
                Assert.Contains(": 2 ligne(s)", cron.Run(new ContexteReplicateur(tt, _Daemon.CreateEnvironment(), old), "system"));

            using (DbConnection renewed = Connect(_Bases.New.DbName))
                export.ExecutePendingImports(tt, renewed);

            Assert.Equal("16389 16389 -|32773 16389 49157", _Bases.New.Scalar("SELECT string_agg(no_ligvte || ' ' || no_entvte || ' ' || COALESCE(no_vendeur::text, '-'), '|' ORDER BY no_ligvte) FROM ligvte"));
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

        [Fact]
        public void OperationsOfTheServiceAreSavedAndPutBackInTheNewBase()
        {
            var tt = new ProgressTraitment();
            var export = new LastChanceExport(_Daemon);
            // An operation written on the child (NUR 5), still in its operations table.
            using (DbConnection old = Connect(_Bases.Old.DbName))
                new Operation(new RepJob(new InsInsertMagic("vendeur", new Field("code_vendeur", 3)))).TraitementOperation(tt, _Daemon.CreateEnvironment(), old);

            export.Export(tt);
            using (DbConnection renewed = Connect(_Bases.New.DbName))
                export.ExecutePendingImports(tt, renewed);

            Assert.Equal(1L, _Bases.New.Scalar("SELECT count(*) FROM vendeur WHERE code_vendeur = 3"));
            Assert.Contains(Directory.GetFiles(_Zone + "recoveries", "*", SearchOption.AllDirectories).Select(Path.GetFileName), f => f.StartsWith("done-operations-"));
        }

        static VNWURL Url(string database)
        {
            return P041_MiseAJourTests.BootedBase.Url(database);
        }

        static DbConnection Connect(string database)
        {
            var conn = StringSQL.CreateConnection(Url(database));
            conn.Open();
            return conn;
        }

        public void Dispose()
        {
            _Daemon.SqlPool.CloseConnections(new ProgressTraitment());
            Directory.Delete(_Zone, true);
        }
    }
}
