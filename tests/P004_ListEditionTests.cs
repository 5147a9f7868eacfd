/*
 * Drives the label print queue window against a seeded order and checks three things: the sheets
 * it builds, what it sends to a thermal printer, and whether the order's print counter moves. Each
 * test builds a job and hands it to Run. Run swaps the global connection pool for one on the
 * fixture's base, shows the queue, and pumps window messages until the job reports state 2 or 30
 * seconds pass. The assertions then read the job and, through Print, the base itself.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using ImpressionDirect;
using ImpressionDirect.ParamIDirect;
using LienSGBDM;
using norteRo.Metier.Mouvement;
using Port;
using RepCommon;
using RepGestionSQL;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The label print queue builds the label sheets of a purchase order (30 copies of one
    /// label: a sheet of 24 and one of 6) on the label base of P017, and counts the print.
    /// </summary>
    [Collection("WinForms")]
    public class P004_ListEditionTests : IClassFixture<P004_ListEditionTests.Database>
    {
        public class Database : P017_EltronTests.Database
        {
            public Database()
            {
                // One order with one line of 30 units of article 10. Order key 1 is the one every
                // job below names, and Print reads the print column of this row.
                Scalar(@"INSERT INTO entcde (no_entcde, no_magasin, code_ent, datevaleur) VALUES (1, 16387, 1, '2026-01-10');
INSERT INTO ligcde (no_ligcde, no_entcde, no_critmod) VALUES (1, 1, 1);
INSERT INTO detcde (no_detcde, no_ligcde, no_article, qt_cde, pa, pv) VALUES (1, 1, 10, 30, 21.40, 49.90);");
            }
        }

        private readonly Database _Db;

        public P004_ListEditionTests(Database db)
        {
            _Db = db;
        }

        /// <summary>
        /// Queues the job on a print queue window, and waits for it to end.
        /// </summary>
        private void Run(TypeEditionEtq Job)
        {
            // The queue reaches the base through the global SGBDM.ListeConnexions, so the
            // fixture's pool is put there. The finally restores whatever was there before, so
            // other tests keep their own pool.
            SqlConnectionsPool pool = _Db.CreatePool(2);
            SqlConnectionsPool before = SGBDM.ListeConnexions;
            SGBDM.ListeConnexions = pool;
            try
            {
                using (var queue = new ListEdition())
                {
                    queue.Show();
                    queue.AddTypeEditionEtq(Job);
                    var watch = Stopwatch.StartNew();
                    // State 2 is the end state every test asserts. DoEvents keeps the window's
                    // message loop turning, since the test holds the UI thread. After 30 seconds
                    // the loop gives up and leaves the failure to the assertions.
                    while (Job.EtatProgression != 2 && watch.Elapsed < TimeSpan.FromSeconds(30))
                        Application.DoEvents();
                }
            }
            finally
            {
                SGBDM.ListeConnexions = before;
            }
        }

        private int Print()
        {
            // Opens its own connection instead of using the pool, so it still works after Run has
            // put the previous pool back.
            using (var conn = StringSQL.CreateConnection(P041_MiseAJourTests.BootedBase.Url(_Db.DbName)))
            {
                conn.Open();
                using (var command = new Npgsql.NpgsqlCommand("SELECT print FROM entcde WHERE no_entcde = 1", conn))
                    return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void ThePrintQueueBuildsTheSheetsOfAnOrderAndCountsItsPrint()
        {
            var job = new TypeEditionEtq { Name = "Commande 1", typeBon = MetierMvt.TypeRealMvt.Commande, _NoBons = new[] { "1" }, modePrepa = true };
            Run(job);

            Assert.Equal(2, job.EtatProgression);
            // The 30 labels of the order are expected as two sheets, 24 labels then 6.
            Assert.Equal(new[] { 24, 6 }, job.pes.Select(p => p.Etiquettes.Count));
            Assert.Equal("rb100", job.pes[0].Etiquettes[0].Code_Modele.ToLower());
            // One counted print is expected here, while the temporary-number test expects this
            // value unchanged.
            Assert.Equal(1, Print());
        }

        [Fact]
        public void OnTheThermalPrinterEachSheetIsSentToThePort()
        {
            var printer = new ImprimanteEltron();
            var job = new TypeEditionEtq { Name = "Commande 1", typeBon = MetierMvt.TypeRealMvt.Commande, _NoLigneBons = new System.Collections.Generic.List<string> { "1" }, port = new PortEtiquettes { Liaison = printer } };
            // EltronBon is a static option, so finally resets it to keep the other tests on the
            // non-thermal path.
            OptionIDirect.EltronBon = true;
            try
            {
                Run(job);
            }
            finally
            {
                OptionIDirect.EltronBon = false;
            }

            Assert.Equal(2, job.EtatProgression);
            Assert.Equal("Commande 1", job.port.Titre);
            // Only the printer text lines starting with P are kept, and one is expected per sheet:
            // P24 then P6.
            Assert.Equal(new[] { "P24", "P6" }, printer.Texte.Split('\n').Where(l => l.StartsWith("P")));
        }

        [Fact]
        public void AnOrderGivenByItsTemporaryNumberOnlyIsPrintedWithoutCountingItsPrint()
        {
            // Read before the job runs, because the class shares one fixture base and another test
            // may already have counted a print.
            int before = Print();
            var job = new TypeEditionEtq { Name = "Commande 1", typeBon = MetierMvt.TypeRealMvt.Commande, _tmpNoBons = new[] { "1" }, modePrepa = true };
            Run(job);

            Assert.Equal(2, job.EtatProgression);
            Assert.Equal(new[] { 24, 6 }, job.pes.Select(p => p.Etiquettes.Count));
            Assert.Equal(before, Print());
        }
    }
}
