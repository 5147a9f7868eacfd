/*
 * Edits the saved import options of setting 61 through the ParamReferencier screen, then reads the
 * stored XML or rows back to see what was written. Fiche opens the setting in a host form, with
 * the fixture's pool as the global connection list, and hands the loaded screen to each test. A
 * test that saves changes setting 61 for the tests that run after it on the shared base.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Listes;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using Referencier2020.Objects;
using Referencier2020.Parametrages;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Import-settings screen (024 ParamReferencier) on the supplier setting 61 that
    /// P024_ImportTests writes (models: code in column 1, label in column 2, category code in column 3).
    /// </summary>
    [Collection("WinForms")]
    public class P024_ParamReferencierTests : IClassFixture<BusinessBase>
    {
        private readonly BusinessBase _Db;

        public P024_ParamReferencierTests(BusinessBase db)
        {
            _Db = db;
            // Building P024_ImportTests runs its seeding constructor, which inserts setting 61
            // only when it is missing.
            new P024_ImportTests(db);
        }

        private static T Champ<T>(ParamReferencier fiche, string nom)
        {
            return (T)typeof(ParamReferencier).GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fiche);
        }

        /// <summary>
        /// Opens setting 61 in its window and runs Action on it once loaded.
        /// </summary>
        private void Fiche(Action<ParamReferencier, Form> Action)
        {
            var before = LienSGBDM.SGBDM.ListeConnexions;
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var host = new Form())
                    {
                        AvForm.WindowsManager.Manager.MainWindow = host;
                        host.Show();
                        var fiche = new ParamReferencier();
                        // The screen's window is reached through FindForm. Waiting for vBChamps to
                        // hold three rows, the three seeded fields, ensures the setting has loaded
                        // before the action runs.
                        fiche.Ouvrir(host, 61L);
                        UiTest.PumpUntil(() => Champ<BInfoChamp>(fiche, "vBChamps").Items.Count == 3);
                        Action(fiche, fiche.FindForm());
                        // The null check covers a screen that is no longer inside a form once a
                        // save has closed it.
                        fiche.FindForm()?.Dispose();
                    }
                });
            }
            finally { LienSGBDM.SGBDM.ListeConnexions = before; }
        }

        [Fact]
        public void AFieldsPlaceEditedOnTheScreenIsSavedAndReadByTheImport()
        {
            Fiche((fiche, fenetre) =>
            {
                // The label moves to column 3, typed in the cell as the user would.
                var champs = Champ<BInfoChamp>(fiche, "vBChamps");
                // Cell 1,1 is the column cell of the second field row, libelle. The text goes to
                // the matching editor, and FermerSaisie(true) commits it.
                champs.EditerCellule(1, 1);
                champs.ControlSaisies[1].Text = "3";
                champs.FermerSaisie(true);
                // The header option is a yes/no: its row gets the yes/no editor.
                var options = Champ<BInfoParam>(fiche, "vBOption");
                options.EditerCellule(0, 1);
                // Editor index 2 is the yes/no editor used on the header option's row.
                options.ControlSaisies[2].Text = "False";
                options.FermerSaisie(true);
                ((Button)fenetre.AcceptButton).PerformClick();
                UiTest.PumpUntil(() => fenetre.IsDisposed);
            });
            OptionImp lu = SerializableXml<OptionImp>.LoadFromXML((string)_Db.Scalar("SELECT donneexml FROM param_referencier WHERE no_param_referencier = 61"));
            // Worked check: with libelle now in column 3, extracting from PULL, ignoré, pull gives
            // pull, so columns count from 1.
            Assert.Equal("pull", lu[TImp.MODELE].Champ("libelle").Extraire(new[] { "PULL", "ignoré", "pull" }));
            // The default passed here is true, so reading false proves the value was stored rather
            // than defaulted.
            Assert.False((bool)lu[TImp.MODELE].Param("LigneEntete", true));
        }

        [Fact]
        public void ASettingWithoutLabelOrWithAnEmptyMappingLinkIsNotSavedUntilTheLinkIsGiven()
        {
            Fiche((fiche, fenetre) =>
            {
                var libelle = Champ<Control>(fiche, "vTextLibelle");
                libelle.Text = "";
                ((Button)fenetre.AcceptButton).PerformClick();
                UiTest.Pump(300);
                Assert.False(fenetre.IsDisposed);

                libelle.Text = "Catalogue 2";
                // Checking the mapping box while avRechReferencier is still empty is the second
                // refused case.
                Champ<CheckBox>(fiche, "vChekRefMapping").Checked = true;
                ((Button)fenetre.AcceptButton).PerformClick();
                UiTest.Pump(300);
                Assert.False(fenetre.IsDisposed);
                Assert.Equal("Catalogue", _Db.Scalar("SELECT libelle FROM param_referencier WHERE no_param_referencier = 61"));

                // With the mapping setting given, it is saved.
                Champ<AvTextBox.AvRechFile>(fiche, "avRechReferencier").Choix = "61";
                ((Button)fenetre.AcceptButton).PerformClick();
                // The setting now names itself, 61, as its mapping setting, and the save closes
                // the window.
                UiTest.PumpUntil(() => fenetre.IsDisposed);
            });
            Assert.Equal("Catalogue 2", _Db.Scalar("SELECT libelle FROM param_referencier WHERE no_param_referencier = 61"));
            // Reopened, the setting shows its mapping setting.
            Fiche((fiche, fenetre) =>
            {
                Assert.True(Champ<CheckBox>(fiche, "vChekRefMapping").Checked);
                Assert.Equal("61", Champ<AvTextBox.AvRechFile>(fiche, "avRechReferencier").Choix);
            });
        }
    }
}
