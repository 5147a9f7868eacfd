/*
 * Runs supplier-file imports against the booted base held by the class fixture. It drives the
 * import screen and the manual-import and category-mapping windows that screen opens, the brand
 * mapping entry screen, and a size-grid extractor called directly. The constructor seeds setting
 * 61 once. Screen tests point the global LienSGBDM.SGBDM.ListeConnexions at the fixture's pool,
 * run inside P003_BrowseTests.WithParams and restore the pool afterwards. Assertions read rows
 * back with _Db.Scalar, so rows written by one test stay visible to the others on the shared base.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using Referencier2020.Importateur;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Supplier-file import (024 InterfaceImportation and its extractors) on a booted base: the
    /// supplier setting 61 of supplier 40 (brand 55) reads models from a CSV file.
    /// </summary>
    [Collection("WinForms")]
    public class P024_ImportTests : IClassFixture<BusinessBase>
    {
        private readonly BusinessBase _Db;

        public P024_ImportTests(BusinessBase db)
        {
            _Db = db;
            // The seed runs only when setting 61 is missing. The fixture base is shared by every
            // test of the class, and P024_ParamReferencierTests also calls this constructor, so
            // without the check the fixed keys would be inserted twice.
            if (Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM param_referencier WHERE no_param_referencier = 61")) > 0)
                return;
            // Models: the code in column 1, the label in column 2, the supplier's category code in
            // column 3 (MA mapped to category 70), a header line.
            var options = new OptionImp();
            options[TImp.MODELE].InfoChamps.Add(new InfoChamp { Nom = "code_modele", Colonne = 1 });
            options[TImp.MODELE].InfoChamps.Add(new InfoChamp { Nom = "libelle", Colonne = 2 });
            options[TImp.MODELE].InfoChamps.Add(new InfoChamp { Nom = "no_categorie1", Colonne = 3 });
            // The header option is stored as a parameter of the model section, which is why every
            // file below starts with a header line.
            options[TImp.MODELE].InfoParams.Add(new InfoParam { OptionImportion = "LigneEntete", Donnee = true });
            // One batch inserts supplier 40 and its link to brand 55, season 80, category 70,
            // mapping row 90 (code MA to category 70 under setting 61) and setting 61 itself. The
            // setting's donneexml is the serialized options, with single quotes doubled for the
            // SQL literal.
            _Db.Scalar("INSERT INTO fournisseur (no_fournisseur, nom) VALUES (40, 'Tissages'); INSERT INTO marque (no_marque, libelle) VALUES (55, 'nk');" +
                       "INSERT INTO lienfourmarque VALUES (40, 55); INSERT INTO saison (no_saison, libelle) VALUES (80, 'Hiver 24');" +
                       "INSERT INTO categorie1 (no_categorie1, libelle) VALUES (70, 'maille'); INSERT INTO ref_mapping (no_ref_mapping, no_param_referencier, typemapping, code_mapping, no_lien, no_categorie1) VALUES (90, 61, 0, 'MA', 70, 70);" +
                       "INSERT INTO param_referencier (no_param_referencier, no_fournisseur, libelle, donneexml) VALUES (61, 40, 'Catalogue', '" + options.ToXml().Replace("'", "''") + "')");
            _Db.Daemon.SqlPool.ReloadSchema(30000);
        }

        private static T Champ<T>(InterfaceImportation window, string nom)
        {
            // Reads a private instance field by name. A wrong name makes GetField return null and
            // the GetValue call throw, which fails the test.
            return (T)typeof(InterfaceImportation).GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        /// <summary>
        /// The import screen on setting 61, its import button enabled, the file of the given
        /// content chosen; the journal windows it opens are closed after the test.
        /// </summary>
        private void ImportScreen(string contenu, Action<InterfaceImportation, Button> test)
        {
            // The temp file is written before the screen opens and is deleted in finally, even
            // when the test action fails.
            string fichier = Path.GetTempFileName();
            File.WriteAllText(fichier, contenu);
            var before = LienSGBDM.SGBDM.ListeConnexions;
            // The screen reaches the base through this global pool, so the pool is pointed at the
            // fixture's and the previous value is restored in finally.
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var window = new InterfaceImportation())
                    {
                        AvForm.WindowsManager.Manager.MainWindow = window;
                        window.Show();
                        var referencier = Champ<AvTextBox.AvRechFile>(window, "avReferencier");
                        // Choosing 61 and validating loads the setting. The test then waits until
                        // that load enables the import button, and sets the file only after that.
                        referencier.Choix = "61";
                        referencier.Valider();
                        var importer = Champ<Button>(window, "vImporter");
                        UiTest.PumpUntil(() => importer.Enabled);
                        Champ<AvControl.AvFichier>(window, "avFichier1").Fichier = fichier;
                        test(window, importer);
                        // ToList copies the owned forms first, because disposing them while
                        // enumerating Application.OpenForms would change the collection.
                        foreach (Form journal in Application.OpenForms.Cast<Form>().Where(f => f.Owner == window).ToList())
                            journal.Dispose();
                    }
                });
            }
            finally
            {
                LienSGBDM.SGBDM.ListeConnexions = before;
                File.Delete(fichier);
            }
        }

        [Fact]
        public void AModelFileIsImportedThroughTheScreenAndAModelAlreadyThereWaitsForTheManualImport()
        {
            ImportScreen("code;libelle\nVESTE;veste laine\nPULL;pull col roulé\n", (window, importer) =>
            {
                // The supplier's only brand is chosen for the user.
                Assert.Equal("55", Champ<AvTextBox.AvRechFile>(window, "avMarque").Choix);

                importer.PerformClick();
                // The import stops on the manual-import window. By then VESTE is written with
                // brand 55, while PULL, already in the base, still has its stored label.
                UiTest.PumpUntil(() => Application.OpenForms.OfType<ImportManuel>().Any());
                Assert.Equal("veste laine:55", _Db.Scalar("SELECT libelle || ':' || no_marque FROM modele WHERE code_modele = 'VESTE'"));
                Assert.Equal("pull laine", _Db.Scalar("SELECT libelle FROM modele WHERE code_modele = 'PULL'"));

                // The user takes the file's values for PULL.
                ImportManuel manuel = Application.OpenForms.OfType<ImportManuel>().Single();
                CheckedListBox liste = manuel.Controls.OfType<CheckedListBox>().Single();
                // Only PULL is listed, as the one code whose model row already exists; VESTE is
                // not offered.
                Assert.Equal(new object[] { "PULL" }, liste.Items.Cast<object>().ToArray());
                liste.SetItemChecked(0, true);
                // The window's single button applies the checked codes and closes the window.
                manuel.Controls.OfType<Button>().Single().PerformClick();
                UiTest.PumpUntil(() => manuel.IsDisposed);
                Assert.Equal("pull col roulé", _Db.Scalar("SELECT libelle FROM modele WHERE code_modele = 'PULL'"));
            });
        }

        [Fact]
        public void ModelsImportedWithACollectionAndASeasonCarryThemAndTheirCategoryCodesMapped()
        {
            ImportScreen("code;libelle;categorie\nGILET;gilet;MA\nCAPE;cape;ZZ\n", (window, importer) =>
            {
                // Collection and season are set before the click, so the import writes them into
                // critmod for each model.
                Champ<AvTextBox.AvRechFile>(window, "avCollection").Choix = "16393";
                Champ<AvTextBox.AvRechFile>(window, "avSaison").Choix = "80";
                importer.PerformClick();
                // ZZ has no mapping: the category mapping screen opens before anything is written.
                UiTest.PumpUntil(() => Application.OpenForms.OfType<Referencier2020.TableRef.RefCategorie1>().Any());
                Assert.Equal(0L, Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM modele WHERE code_modele IN ('GILET', 'CAPE')")));
                // Closing the mapping window without adding ZZ lets the import go on and write
                // both models.
                Application.OpenForms.OfType<Referencier2020.TableRef.RefCategorie1>().Single().Close();
                UiTest.PumpUntil(() => Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM modele WHERE code_modele IN ('GILET', 'CAPE')")) == 2);
                // GILET's code MA maps through row 90 to category 70, so the row reads
                // 70:55:16393:80. That is the category, brand 55 from the supplier, then the
                // collection and season chosen on the screen.
                Assert.Equal("70:55:16393:80", _Db.Scalar("SELECT m.no_categorie1 || ':' || m.no_marque || ':' || c.no_collection || ':' || c.no_saison FROM modele AS m JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE m.code_modele = 'GILET'"));
                // Still unmapped, CAPE's code is left out.
                Assert.Equal(16384L, Convert.ToInt64(_Db.Scalar("SELECT no_categorie1 FROM modele WHERE code_modele = 'CAPE'")));
            });
        }

        [Fact]
        public void AMappingRowIsSavedFromTheEntryScreenTheImportsMappingWindowOpens()
        {
            var before = LienSGBDM.SGBDM.ListeConnexions;
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var window = new Referencier2020.TableRef.RefMarque())
                    {
                        AvForm.WindowsManager.Manager.MainWindow = window;
                        // As on the import path, the setting is filtered before Show, so the
                        // create button's entry screen starts on 61.
                        window.Filtre("61");
                        window.Show();
                        UiTest.Pump(300);
                        ((Button)window.Controls.Find("vButtonCreate", true)[0]).PerformClick();
                        // The entry window is taken as the last open form, the one the create
                        // button has just opened.
                        Form saisie = Application.OpenForms.Cast<Form>().Last();
                        var referencier = (AvTextBox.AvRechFile)saisie.Controls.Find("avReferencier", true)[0];
                        // The setting of the window is given and locked.
                        Assert.Equal("61", referencier.Choix);
                        Assert.False(referencier.Enabled);

                        ((AvTextBox.AvRechFile)saisie.Controls.Find("avRecherche", true)[0]).Choix = "55";
                        // Without a code the row is refused.
                        ((Button)saisie.AcceptButton).PerformClick();
                        UiTest.Pump(300);
                        // A refused save leaves the entry window open. After the second click,
                        // IsDisposed becoming true is the sign that the row was saved.
                        Assert.False(saisie.IsDisposed);

                        saisie.Controls.Find("vCode", true)[0].Text = "NK";
                        ((Button)saisie.AcceptButton).PerformClick();
                        UiTest.PumpUntil(() => saisie.IsDisposed);
                    }
                });
                // The row written from the brand window holds setting 61, kind 10 and link 55, the
                // brand picked in avRecherche.
                Assert.Equal("61:10:55", _Db.Scalar("SELECT no_param_referencier || ':' || typemapping || ':' || no_lien FROM ref_mapping WHERE code_mapping = 'NK'"));
            }
            finally { LienSGBDM.SGBDM.ListeConnexions = before; }
        }

        [Fact]
        public void AFileIsKnownAsImportedByItsContentOnceWrittenAndALineWithoutItsKeyIsLeftOut()
        {
            // The two temp files have the same content. The import reads one and the control runs
            // on the other, so a match must come from the content, not from the path.
            string fichier = Path.GetTempFileName(), copie = Path.GetTempFileName();
            // With no header option the first line is data. The middle line, a lone ;, has an
            // empty label and is skipped with a warning, which leaves two grids.
            File.WriteAllText(fichier, "Grille enfant\n;\nGrille adulte\n");
            File.Copy(fichier, copie, true);
            try
            {
                var options = new OptionImp();
                options[TImp.GRILLE_TAILLE].InfoChamps.Add(new InfoChamp { Nom = "libelle", Colonne = 1 });
                var import = new piu_Referencier2020.Importateur.ITailleGrille(new IEClient("Catalogue"), null, options, "61");
                using (var ctx = _Db.Context())
                {
                    import.Importer(fichier, ctx);
                    // Read but not yet written: not imported.
                    Assert.False(import.ControleDuFichier(ctx, copie));
                    import.FinEnregistrement(ctx);
                    // The copy is seen as already imported only after FinEnregistrement has
                    // written the rows.
                    Assert.True(import.ControleDuFichier(ctx, copie));
                }
                Assert.Equal(2L, Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM grille_taille WHERE libelle IN ('Grille enfant', 'Grille adulte')")));
                Assert.True(import.IExtracteur.GetULogInfo().HasWarning);
            }
            finally
            {
                File.Delete(fichier);
                File.Delete(copie);
            }
        }
    }
}
