using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LoadResources;
using ManagedReports.Cron;
using ManagedReports.Params;
using norroZo.Utilitaire;
using norteRo.Metier.BaseSetup;
using RepGestionBase;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The cron task «Générer une analyse» (TachesCron.MReport): it computes a stored analysis and
    /// mails it to profiles as an internal message.
    /// </summary>
    [Collection("RepMetier")]
    public class P041_MReportTests : IClassFixture<P041_MReportTests.Database>
    {
        /// <summary>
        /// A base booted by the program whose store takes the boot's currency (Euro, 16384) as in
        /// an installed base, with the sales of two stores in euros (1001, 1002) and one in
        /// dollars (1003).
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                Scalar("UPDATE magasin SET no_monnaies = 16384 WHERE no_magasin = 16384;"
                    + " INSERT INTO monnaies (no_monnaies, nom, symbole, code_int, code_int_a) VALUES (2002, 'dollar', '$', '840', 'USD');"
                    + " INSERT INTO magasin (no_magasin, code_magasin, no_monnaies, nom) VALUES (1001, 1, 16384, 'Lyon'), (1002, 2, 16384, 'Nice'), (1003, 3, 2002, 'Boston');"
                    + " INSERT INTO entvte (no_entvte, no_magasin) VALUES (16389, 1001), (32773, 1002), (49157, 1003);"
                    + " INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (16389, 16389), (32773, 16389), (49157, 32773), (65541, 49157)");
                // As RepDaemon sizes its pool (the report reads definitions on a second connection).
                Daemon.SqlPool.MaxConcurrentConnect = Daemon.Config.RemoteConfiguration.MaxSqlConnections;
            }
        }

        readonly Database _Db;

        public P041_MReportTests(Database db)
        {
            _Db = db;
            RepMetier.Comportement.SchemaPool = _Db.Daemon.SqlPool;
        }

        ContexteReplicateur Context()
        {
            return new ContexteReplicateur(_Db.Daemon.CreateTraitment(LString.From("test")), new RepEnvironment(_Db.Daemon) { NUR = 5 });
        }

        CronTache Task(string noEdition, bool exportPDF = false, string filters = "")
        {
            var task = CronTache.CreateFromOperation("RepDaemon|RepDaemon.TachesCron.MReport");
            task.Libelle = "Ventes";
            var args = new CronArgsMReport { NoEdition = noEdition, ExportPDF = exportPDF, ExportCSV = true, Filters = filters };
            args.MsgOut.Subject = "Ventes du jour";
            args.MsgOut.Destinataires.Add("16384");
            args.MsgOut.AttachmentName = "ventes";
            task.Config = args.ToXml();
            return task;
        }

        /// <summary>
        /// The analysis «Tickets par magasin», stored; its number.
        /// </summary>
        string ImportAnalysis()
        {
            using (var ctx = Context())
                MetierDefinitions.Import(ctx, new EMEdition
                {
                    EditionUID = "{ventes-magasin}",
                    Title = "Tickets par magasin",
                    Levels = 1,
                    Select = "e.no_magasin AS \"Magasin\", count(*) AS \"Tickets\"",
                    From = "FROM ligvte AS l JOIN entvte AS e USING (no_entvte)",
                    GroupBy = "e.no_magasin",
                    OrderBy = "e.no_magasin",
                });
            return _Db.Scalar("SELECT no_definitions FROM definitions WHERE uid = '{ventes-magasin}'").ToString();
        }

        static string Filter(params string[] stores)
        {
            var filter = new Filters.UserFilterComponent(null, null);
            foreach (string store in stores)
                filter.Include("Magasin", store);
            return filter.XMLFilter;
        }

        string Attachment(string name)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)_Db.Scalar("SELECT string_agg(data, '' ORDER BY ordre) FROM piece_jointe_data JOIN piece_jointe USING (no_piece_jointe) WHERE name = '" + name + "'")));
        }

        [Fact]
        public void AnalysisIsMailedAsCsv()
        {
            string noEdition = ImportAnalysis();
            // Run twice, as on two days with the same sales: the second message holds the same file.
            for (int i = 0; i < 2; i++)
                using (var ctx = Context())
                    Assert.Equal("", Task(noEdition, false, Filter("1001", "1002")).Run(ctx, "test"));

            Assert.Equal("2|Ventes du jour|16384", _Db.Scalar("SELECT count(*) || '|' || min(m.subject) || '|' || min(p.no_profil) FROM imessage AS m JOIN imessageprofil AS p USING (no_imessage) JOIN piece_jointe_imessage USING (no_imessage) JOIN piece_jointe AS j USING (no_piece_jointe) WHERE j.name = 'ventes.csv'"));
            string csv = Attachment("ventes.csv");
            Assert.Equal("Magasin,Tickets\n1001,2\n1002,1\n", csv.Replace("\r\n", "\n").TrimStart('\uFEFF'));
        }

        /// <summary>
        /// The stores of the filter use two currencies: the analysis is mailed once per currency,
        /// each file with the rows of that currency's store.
        /// </summary>
        [Fact]
        public void AnalysisOverTwoCurrenciesIsMailedOncePerCurrency()
        {
            string noEdition = ImportAnalysis();
            using (var ctx = Context())
                Assert.Equal("", Task(noEdition, true, Filter("1001", "1003")).Run(ctx, "test"));

            Assert.Equal("ventes, en Dollar.csv|ventes, en Dollar.pdf|ventes, en Euro.csv|ventes, en Euro.pdf", _Db.Scalar("SELECT string_agg(name, '|' ORDER BY name) FROM piece_jointe WHERE name LIKE 'ventes, en %'"));
            foreach (var store in new[] { new[] { "Euro", "1001", "1003" }, new[] { "Dollar", "1003", "1001" } })
            {
                string csv = Attachment("ventes, en " + store[0] + ".csv").Replace("\r\n", "\n");
                Assert.Contains("\n" + store[1] + ",", csv);
                Assert.DoesNotContain(store[2], csv);
                string pdf = Attachment("ventes, en " + store[0] + ".pdf");
                Assert.Contains("(" + store[1] + ") Tj", pdf);
                Assert.DoesNotContain("(" + store[2] + ") Tj", pdf);
            }
        }

        /// <summary>
        /// Each CSV file mailed is written on the NF525 audit trail, also when there is one a
        /// currency.
        /// </summary>
        [Fact]
        public void EachCurrencysCsvIsAudited()
        {
            string noEdition = ImportAnalysis();
            string trail = Path.Combine(_Db.Zone, "audit-nf525", "5");
            Directory.CreateDirectory(trail);
            var logs = _Db.Daemon.LogSystem;
            var previous = logs.NF525Manager;
            logs.OpenAuditNF525(new logger.GestionnaireAuditNF525(5, trail));
            try
            {
                using (var ctx = Context())
                    Assert.Equal("", Task(noEdition, false, Filter("1001", "1003")).Run(ctx, "test"));
            }
            finally
            {
                logs.OpenAuditNF525(previous);
            }
            string audited = string.Join("\n", Directory.GetFiles(trail, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("dans le CSV : ventes, en Euro.csv", audited);
            Assert.Contains("dans le CSV : ventes, en Dollar.csv", audited);
        }

        [Fact]
        public void MissingAnalysisFailsTheTaskAndSendsNothing()
        {
            object messages = _Db.Scalar("SELECT count(*) FROM imessage");
            using (var ctx = Context())
                Assert.Contains("n'a pas été trouvé", Task("404").Run(ctx, "test"));
            Assert.Equal(messages, _Db.Scalar("SELECT count(*) FROM imessage"));
        }

        /// <summary>
        /// The boot's auto-update (AutoUpdateDefinitions, on a master whose build changed) has
        /// stored the built-in report elements: an unchanged build writes nothing.
        /// </summary>
        [Fact]
        public void BuiltInReportElementsAreStoredOnce()
        {
            Assert.Equal(100L, _Db.Scalar("SELECT count(*) FROM definitions WHERE category = 16 AND uid LIKE '{propriete-%'"));
            object operations = _Db.Scalar("SELECT count(*) FROM operations");

            var checkReports = typeof(RepDaemon).Assembly.GetType("RepDaemon.Utilitaires.MiseAJour.AutoUpdateDefinitions").GetMethod("CheckReports", BindingFlags.NonPublic | BindingFlags.Static);
            using (var ctx = Context())
                checkReports.Invoke(null, new object[] { ctx });
            Assert.Equal(operations, _Db.Scalar("SELECT count(*) FROM operations"));
        }
    }
}
