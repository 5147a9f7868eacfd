/*
 * Tests the seasons window ParamSaisons. A season created through its edit dialog appears in the
 * list and is written to the saison table. The same dialog, reached through modify, then refuses
 * an empty label and saves a new one. The constructor makes a two-connection pool the front end's
 * SGBDM.ListeConnexions, and Dispose clears it and closes the connections. Save fills the label of
 * the most recent ParamSaisonsModif and clicks its accept button, returning the form so callers
 * can watch whether it closes.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using BaseSetup;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P002_SaisonsTests : IClassFixture<P042_RepGestionSQLTests.Database>, IDisposable
    {
        private readonly SqlConnectionsPool _Pool;
        private readonly ProgressTraitment _Tt = new ProgressTraitment();

        public P002_SaisonsTests(P042_RepGestionSQLTests.Database db)
        {
            _Pool = db.CreatePool(2);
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

        private static ParamSaisonsModif Save(string libelle)
        {
            // The create and modify buttons hand the test no reference to the dialog, so it is
            // found in Application.OpenForms. Last takes the one opened most recently.
            ParamSaisonsModif form = Application.OpenForms.OfType<ParamSaisonsModif>().Last();
            Find<TextBox>(form, "vTextBoxLibelle").Text = libelle;
            ((Button)form.AcceptButton).PerformClick();
            return form;
        }

        [Fact]
        public void ASeasonIsCreatedThenRenamedFromTheSeasonsWindow()
        {
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                using (var window = new ParamSaisons())
                {
                    AvForm.WindowsManager.Manager.MainWindow = window;
                    window.Show();
                    var list = Find<Browse.Browse>(window, "browse");
                    // Lets the list load its initial rows before the create button is used.
                    UiTest.Pump(300);

                    Find<Button>(window, "vButtonCreate").PerformClick();
                    ParamSaisonsModif creation = Save("Hiver 2026");
                    // Waits for both the dialog to close and the list to show the one new row.
                    UiTest.PumpUntil(() => creation.IsDisposed && list.Items.Count == 1);
                    long no = Convert.ToInt64(Scalar("SELECT no_saison FROM saison WHERE libelle = 'Hiver 2026'"));

                    list.SelectedIndex = 0;
                    Find<Button>(window, "vButtonModify").PerformClick();
                    ParamSaisonsModif modification = Application.OpenForms.OfType<ParamSaisonsModif>().Last();
                    Assert.Equal("Hiver 2026", Find<TextBox>(modification, "vTextBoxLibelle").Text);
                    // An empty label is refused and the dialog stays open. The same form is then
                    // saved again with a valid label.
                    Assert.False(Save("").IsDisposed);
                    Save("Hiver 2026-27");
                    UiTest.PumpUntil(() => modification.IsDisposed);
                    Assert.Equal("Hiver 2026-27", Scalar("SELECT libelle FROM saison WHERE no_saison = " + no));
                }
            });
        }
    }
}
