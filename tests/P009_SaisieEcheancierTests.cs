/*
 * Drives the schedule entry screen and the schedules list through their windows, on the seeded
 * base of P009_EcheancierTests. Each class swaps a pool of ten connections into
 * SGBDM.ListeConnexions for its tests and clears it in Dispose, and Scalar borrows one connection
 * and returns it. Controls are found by name at any depth. UiTest.PumpUntil pumps messages until
 * the background loads have filled those controls.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using Echeancier;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P009_SaisieEcheancierTests : IClassFixture<P009_EcheancierTests.Database>, IDisposable
    {
        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        public P009_SaisieEcheancierTests(P009_EcheancierTests.Database db)
        {
            _Pool = db.CreatePool(10);
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(_Tt);
        }

        private object Scalar(string sql)
        {
            DbConnection conn = _Pool.GetConnection(_Tt);
            try { return SQLDirectReader.Scalar(_Tt, conn, sql); }
            finally { _Pool.Delock(conn); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Takes the first match. An unknown name throws IndexOutOfRangeException from the
            // empty array, which fails the test.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TheEntryScreenTakesTheReceptionGivenAndRefusesASaveWithoutPaymentMode()
        {
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var main = AvForm.WindowsManager.Manager.MainWindow;
                // As in the program, a main window is open behind the screen: the background reads
                // that end after the screen's window is made but before it shows end on it.
                var behind = new Form();
                behind.Show();
                AvForm.WindowsManager.Manager.MainWindow = behind;
                var fiche = new SaisieEcheancier();
                // The list in the third slot names the reception to load, here the seeded 16391.
                fiche.SetBrowseContext(new object[] { "", null, new List<string> { "16391" } });
                fiche.Ouvrir(null, null);
                Form window = fiche.FindForm();
                try
                {
                    // The amount comes from a background load, so the test waits for 1000 instead
                    // of reading it straight away.
                    UiTest.PumpUntil(() => Find<NumericUpDown>(window, "vNumericUpDownMontantHT").Value == 1000m);
                    Assert.Equal(20m, Find<NumericUpDown>(window, "vNumericUpDownFrais").Value);
                    Assert.Equal("16385", Find<AvTextBox.AvRechFile>(window, "avRechFileFournisseur").Choix);

                    ((Button)window.AcceptButton).PerformClick();
                    // No payment mode was chosen, so the save is expected to be refused: the
                    // window stays open and no schedule row with an empty invoice number is
                    // written.
                    UiTest.Pump(500);
                    Assert.False(window.IsDisposed);
                    Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT count(*) FROM entech WHERE facture = ''")));
                }
                finally
                {
                    // Both windows are disposed and the previous main window is restored, whatever
                    // the assertions did.
                    window.Dispose();
                    behind.Dispose();
                    AvForm.WindowsManager.Manager.MainWindow = main;
                }
            });
        }
    }

    [Collection("WinForms")]
    public class P009_ListeEcheanciersTests : IClassFixture<P009_EcheancierTests.Database>, IDisposable
    {
        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        public P009_ListeEcheanciersTests(P009_EcheancierTests.Database db)
        {
            _Pool = db.CreatePool(10);
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(_Tt);
        }

        private object Scalar(string sql)
        {
            DbConnection conn = _Pool.GetConnection(_Tt);
            try { return SQLDirectReader.Scalar(_Tt, conn, sql); }
            finally { _Pool.Delock(conn); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TheSchedulesListOpensTheEntryScreenOnTheScheduleChosen()
        {
            // Each test class gets its own fixture base, so this schedule is the only row the list
            // should show.
            Scalar("INSERT INTO entech (no_entech, no_fournisseur, facture, date_facture, montant, montantttc) VALUES (16400, 16385, 'F-LISTE', '2026-02-01', 300, 360) RETURNING no_entech");
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var main = AvForm.WindowsManager.Manager.MainWindow;
                // The using disposes the list window after the finally has restored the main
                // window.
                using (var window = new ListeEcheanciers())
                try
                {
                    AvForm.WindowsManager.Manager.MainWindow = window;
                    window.Show();
                    var list = Find<Browse.Browse>(window, "browse");
                    // Waits for the background fill of the browse.
                    UiTest.PumpUntil(() => list.Items.Count == 1);
                    list.SelectedIndex = 0;
                    Find<Button>(window, "vButtonModify").PerformClick();
                    // The record window is looked up by its form name first, and otherwise by the
                    // open form that holds the SaisieEcheancier control.
                    var fiche = (SaisieEcheancier)Find<Control>(Application.OpenForms["RecordWindow"] ?? FindRecordWindow(), "SaisieEcheancier");
                    // The invoice number is filled in by the screen's load of the chosen row.
                    UiTest.PumpUntil(() => Find<TextBox>(fiche, "vTextBoxNumFacture").Text == "F-LISTE");
                    UiTest.Pump(500);
                    fiche.FindForm().Close();
                    UiTest.PumpUntil(() => fiche.IsDisposed);
                }
                finally
                {
                    AvForm.WindowsManager.Manager.MainWindow = main;
                }
            });
        }

        /// <summary>
        /// Searches only the direct children of each open form, unlike Find, and returns null when
        /// no form holds the screen.
        /// </summary>
        private static Form FindRecordWindow()
        {
            foreach (Form form in Application.OpenForms)
                if (form.Controls.Find("SaisieEcheancier", false).Length > 0)
                    return form;
            return null;
        }

    }
}
