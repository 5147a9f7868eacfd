using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FicheStock;
using LienSGBDM;
using RepGestionSQL;
using SelectionUniversel;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The stock card the model picker opens on its selection (P044's models and criteria).
    /// </summary>
    [Collection("WinForms")]
    public class P019_FicheStockTests : IClassFixture<P044_SelectionUniverselTests.Database>, IDisposable
    {
        private readonly SqlConnectionsPool _Pool;

        public P019_FicheStockTests(P044_SelectionUniverselTests.Database db)
        {
            _Pool = db.CreatePool();
            SGBDM.ListeConnexions = _Pool;
        }

        public void Dispose()
        {
            SGBDM.ListeConnexions = null;
            _Pool.CloseConnections(new ProgressTraitment());
        }

        [Fact]
        public void TheStockCardOpenedByThePickerHandsBackTheCriterionChosenAndNoneWhenClosed()
        {
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var main = AvForm.WindowsManager.Manager.MainWindow;
                using (var form = new Form())
                using (var picker = new AvSelectCritere { AutoLoad = false })
                try
                {
                    form.Controls.Add(picker);
                    form.Show();
                    AvForm.WindowsManager.Manager.MainWindow = form;
                    picker.Choix = "16520";
                    FSMere fiche = null;
                    picker.EvAvantOpenFicheStock += (s, e) => fiche = (FSMere)s;
                    var open = (Button)typeof(AvSelectCritere).GetField("vButtonFS", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(picker);

                    open.PerformClick();
                    var list = (Browse.Browse)fiche.Controls.Find("browse", true).Single();
                    // The quarantined model's criterion is left out.
                    UiTest.PumpUntil(() => list.Items.Count == 4);
                    fiche.Close();
                    Assert.Equal("16520", picker.Choix);

                    open.PerformClick();
                    list = (Browse.Browse)fiche.Controls.Find("browse", true).Single();
                    UiTest.PumpUntil(() => list.Items.Count == 4);
                    list.SelectedIndex = Enumerable.Range(0, 4).Single(i => Convert.ToString(list.GetChampDeReference(i)) == "16523");
                    ((Button)fiche.Controls.Find("vButtonSelect", true).Single()).PerformClick();
                    Assert.Equal("16523", picker.Choix);
                    Assert.Equal("XYZ9\r\nBlanc", picker.ModeleText);
                }
                finally { AvForm.WindowsManager.Manager.MainWindow = main; }
            });
        }
    }
}
