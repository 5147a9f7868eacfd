/*
 * Builds payment schedules with ManageEcheancier on a seeded reception and checks the instalment
 * amounts, dates and saved rows. The first test loads the reception, splits it into three monthly
 * instalments and saves through a replicator context, then reads entech, ligech and entmvt. The
 * second recomputes an in-memory schedule whose first instalment is already paid. The constructor
 * points SGBDM.ListeConnexions at the fixture's pool, and Dispose clears it and closes the
 * connections.
 */
using System;
using System.Data.Common;
using Echeancier;
using LienSGBDM;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    public class P009_EcheancierTests : IClassFixture<P009_EcheancierTests.Database>, IDisposable
    {
        /// <summary>
        /// A base booted by the program, with a reception of 1000 (one line taxed 20 %) plus 20 of
        /// fees from a supplier.
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            public Database()
            {
                // 1000 taxed at 20 % gives 1200 including tax. The fees of 20 come on top, so the
                // total to pay is 1220.
                Scalar(@"
INSERT INTO pays (no_pays, pays) VALUES (16384, 'France');
INSERT INTO fournisseur (no_fournisseur, no_pays, nom) VALUES (16385, 16384, 'Tissus SA');
INSERT INTO groupe_taxe (no_groupe_taxe, code_tva) VALUES (16387, 1);
INSERT INTO modele (no_modele, code_modele, no_groupe_taxe) VALUES (16386, 'M1', 16387);
INSERT INTO critmod (no_critmod, no_modele) VALUES (16388, 16386);
INSERT INTO taxe (no_taxe, no_groupe_taxe, no_pays) VALUES (16389, 16387, 16384);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux) VALUES (16390, 16389, 0.2);
INSERT INTO regech (no_regech) VALUES (1);
INSERT INTO entmvt (no_entmvt, no_fournisseur, date_ent, datevaleur, frais) VALUES (16391, 16385, '2026-01-10', '2026-01-10', 20);
INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, pa) VALUES (16392, 16391, 16388, 1000);");
            }
        }

        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        public P009_EcheancierTests(Database db)
        {
            _Pool = db.CreatePool();
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(_Tt);
        }

        /// <summary>
        /// Borrows a pooled connection and hands it back in finally, even when the query throws.
        /// </summary>
        private object Scalar(string sql)
        {
            DbConnection conn = _Pool.GetConnection(_Tt);
            try { return SQLDirectReader.Scalar(_Tt, conn, sql); }
            finally { _Pool.Delock(conn); }
        }

        [Fact]
        public void AReceptionIsPaidInThreeMonthlyInstalmentsSavedThroughTheReplicator()
        {
            var schedule = new ManageEcheancier("", Parametre.CurrentUser.Params);
            schedule.LoadBonsReception(_Tt, _Pool, "e.no_entmvt = 16391");
            ManageBonsReception reception = schedule.BonsReception["16391"];
            // 1000 plus 20 % tax gives 1200.
            Assert.Equal(1200m, reception.MontantTTC);

            schedule.NoFournisseur = reception.NoFournisseur;
            schedule.NumFacture = "F-26-001";
            schedule.DateFacture = new DateTime(2026, 1, 12);
            schedule.MontantHT = reception.Montant;
            schedule.MontantTTC = reception.MontantTTC;
            schedule.Frais = reception.Frais;
            schedule.TTC = true;
            // 1200 plus 20 of fees, less the credit note, gives the 1220 that the instalments
            // split.
            schedule.TotalAPayer = schedule.MontantTTC + schedule.Frais - schedule.Avoir;
            schedule.NbPaiements = 3;
            schedule.CalculEcheances(new DateTime(2026, 1, 31), "1", "Virement", StatutEcheance.AVENIR, TypeMontant.Tiers, 0, JourPaiement.FinMois);

            // 1220 / 3 = 406.666…. The first two round to 406.67, and the last takes the
            // remainder: 1220 − 813.34 = 406.66.
            Assert.Equal(new[] { 406.67m, 406.67m, 406.66m }, schedule.Echeances.ConvertAll(e => e.Montant));
            // With the month-end payment day, the second instalment falls on the last day of
            // February.
            Assert.Equal(new DateTime(2026, 2, 28), schedule.Echeances[1].DatePaiement);
            Assert.Equal(0m, schedule.MontantResteFacture);

            DbConnection conn = _Pool.GetConnection(_Tt);
            try
            {
                // SaveEcheancier gives the instructions and SendToReplicateur runs them on the
                // borrowed connection. The finally hands that connection back to the pool.
                using (var ctx = new ContexteReplicateur(new ProgressTraitment(), new RepEnvironment(null) { NUR = 5 }, conn))
                    ctx.SendToReplicateur(schedule.SaveEcheancier());
            }
            finally { _Pool.Delock(conn); }

            long no = Convert.ToInt64(Scalar("SELECT no_entech FROM entech WHERE facture = 'F-26-001' AND tva AND montantttc = 1200 AND frais = 20"));
            Assert.Equal(1220m, Convert.ToDecimal(Scalar("SELECT sum(somme) FROM ligech WHERE no_entech = " + no)));
            // Three month-end instalments starting on 31 January end on 31 March.
            Assert.Equal("2026-03-31", Convert.ToString(Scalar("SELECT max(date_ech)::text FROM ligech WHERE no_entech = " + no)));
            // The save also links the reception to the new schedule.
            Assert.Equal(no, Convert.ToInt64(Scalar("SELECT no_entech FROM entmvt WHERE no_entmvt = 16391")));
        }

        [Fact]
        public void RecomputingASavedScheduleSpreadsTheBalanceOverTheUnpaidInstalmentsOnly()
        {
            // A non-empty key makes this an existing schedule: 1000 to pay over three instalments
            // of 400, the first one paid.
            var schedule = new ManageEcheancier("77", Parametre.CurrentUser.Params) { TotalAPayer = 1000 };
            for (int i = 0; i < 3; i++)
                schedule.Echeances.Add(new ManageEcheance(schedule, (80 + i).ToString()) { Montant = 400, StatutPaiement = i == 0 ? StatutEcheance.PAYEE : StatutEcheance.AVENIR });

            schedule.CalculEcheances(DateTime.Today, "1", "", StatutEcheance.AVENIR, TypeMontant.Tiers, 0, JourPaiement.DateExacte);

            // The paid 400 stays, and the balance 1000 − 400 = 600 is spread as 300 and 300 over
            // the two unpaid instalments.
            Assert.Equal(new[] { 400m, 300m, 300m }, schedule.Echeances.ConvertAll(e => e.Montant));
            // Only the two changed instalments produce updates of ligech.
            Assert.Equal(2, schedule.SaveEcheancier().Instructions.FindAll(i => i is InstructionUpdate && i.Table == "ligech").Count);
        }
    }
}
