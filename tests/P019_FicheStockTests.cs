/*
 * Two WinForms tests of screens opened from a model selection. The first drives the criterion
 * picker's stock card button over P044's models and criteria. It captures the opened card through
 * the picker's event and checks what the picker keeps when the card is closed and when a row is
 * chosen. The second launches the InventaireDirect entry of the model-selection plugins with a
 * host filter on the shared BusinessBase. It validates the form twice and checks the inventory
 * row, its criteria and the inventory list. Both tests set a main window and put the previous one
 * back in a finally block.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FicheStock;
using Filters;
using Filters.Extractor;
using Inventaires;
using LienSGBDM;
using PlugIns;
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
            // The picker and the stock card read through this global pool, so it is set per test
            // and cleared in Dispose.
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
            // The whole body runs inside P003_BrowseTests.WithParams with a fresh FormatParams.
            P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
            {
                var main = AvForm.WindowsManager.Manager.MainWindow;
                using (var form = new Form())
                using (var picker = new AvSelectCritere { AutoLoad = false })
                try
                {
                    form.Controls.Add(picker);
                    form.Show();
                    // The form hosting the picker is made the main window before the card is
                    // opened.
                    AvForm.WindowsManager.Manager.MainWindow = form;
                    // The preset choice shows whether closing the card without selecting leaves
                    // Choix alone.
                    picker.Choix = "16520";
                    FSMere fiche = null;
                    // The event is the only handle on the FSMere card the button opens; it is
                    // captured before the click.
                    picker.EvAvantOpenFicheStock += (s, e) => fiche = (FSMere)s;
                    // vButtonFS is private, so reflection fetches it to click it.
                    var open = (Button)typeof(AvSelectCritere).GetField("vButtonFS", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(picker);

                    open.PerformClick();
                    var list = (Browse.Browse)fiche.Controls.Find("browse", true).Single();
                    // The quarantined model's criterion is left out.
                    UiTest.PumpUntil(() => list.Items.Count == 4);
                    // Closing without selecting keeps the preset choice 16520.
                    fiche.Close();
                    Assert.Equal("16520", picker.Choix);

                    open.PerformClick();
                    list = (Browse.Browse)fiche.Controls.Find("browse", true).Single();
                    UiTest.PumpUntil(() => list.Items.Count == 4);
                    // Picks the one row whose reference is criterion 16523; Single throws if none
                    // or several match.
                    list.SelectedIndex = Enumerable.Range(0, 4).Single(i => Convert.ToString(list.GetChampDeReference(i)) == "16523");
                    ((Button)fiche.Controls.Find("vButtonSelect", true).Single()).PerformClick();
                    Assert.Equal("16523", picker.Choix);
                    // ModeleText holds the model code and the criterion label separated by CRLF.
                    Assert.Equal("XYZ9\r\nBlanc", picker.ModeleText);
                }
                finally { AvForm.WindowsManager.Manager.MainWindow = main; }
            });
        }
    }

    /// <summary>
    /// The inventory the Inventaires entry opens on a model selection (InventaireDirect), on the
    /// booted base of BusinessBase with two models of its own.
    /// </summary>
    [Collection("BusinessBase")]
    public class P019_InventaireDirectTests
    {
        private readonly BusinessBase _Base;

        public P019_InventaireDirectTests(BusinessBase b)
        {
            _Base = b;
        }

        [Fact]
        public void AnInventoryOfTheStoreIsMadeOverTheCriteriaOfTheModelsChosenAndListed()
        {
            // Model INV1 has two criteria and INV2 one; only INV1 is included in the filter below,
            // so INV2's criterion 12058628 must stay out of the inventory.
            _Base.Scalar(@"INSERT INTO modele (no_modele, code_modele, libelle) VALUES (12058624, 'INV1', 'veste'), (12058625, 'INV2', 'gilet');
                INSERT INTO critmod (no_critmod, no_modele, code, libelle) VALUES (12058626, 12058624, 'INV1-B', 'bleu'), (12058627, 12058624, 'INV1-N', 'noir'), (12058628, 12058625, 'INV2-B', 'bleu')");
            P015_GueltesTests.Ecran(_Base, () =>
            {
                // The host's filter of the models, on the first model.
                var modeles = new FrontEndFilterComponent();
                // The Modele category maps the filter onto modele.no_modele, which is how the
                // entry learns which models were chosen.
                modeles.AddPossibleExtraction(new[] { new ExtractCategory(new ExtractCategoryInfos { Id = "Modele", ConcernedFields = new[] { new ExtractFieldInfos("modele", "no_modele") } }) });
                modeles.Include("Modele", "12058624");
                // Of the model-selection plugins, the one that calls InventaireDirect is launched,
                // and the form it opens is the last open InventaireDirect.
                P015_GueltesTests.Selections().OfType<PluginSelectModele>().Single(e => e.CallEntry == typeof(InventaireDirect)).Launch(modeles, null);
                InventaireDirect fiche = Application.OpenForms.OfType<InventaireDirect>().Last();

                // With no label entered, validation keeps the form open and writes no invent row.
                P015_GueltesTests.Valider(fiche);
                Assert.False(fiche.IsDisposed);
                Assert.Equal(0L, _Base.Scalar("SELECT count(*) FROM invent"));

                P015_GueltesTests.Find<TextBox>(fiche, "vTextBoxLibelle").Text = "Vestes";
                // Once a label is given, validation closes the form and creates an open inventory
                // (state 0) dated today for store 16384 in currency 16384.
                P015_GueltesTests.Valider(fiche);
                Assert.True(fiche.IsDisposed);
                long no = Convert.ToInt64(_Base.Scalar("SELECT no_invent FROM invent WHERE libelle = 'Vestes' AND no_magasin = 16384 AND date_inv = CURRENT_DATE AND state = 0 AND no_monnaies = 16384"));
                // Only INV1's two criteria are attached to the inventory, in criterion order.
                Assert.Equal("12058626,12058627", _Base.Scalar("SELECT string_agg(no_critmod::text, ',' ORDER BY no_critmod) FROM invcritmod WHERE no_invent = " + no));

                using (var liste = new ListeInventaires())
                {
                    liste.Show();
                    var browse = P015_GueltesTests.Find<Browse.Browse>(liste, "browse");
                    UiTest.PumpUntil(() => browse.Items.Count == 1);
                    // The inventory list shows exactly the one inventory just created.
                    Assert.Equal(no, Convert.ToInt64(browse.GetChampDeReference(0)));
                }
            });
        }
    }
}
