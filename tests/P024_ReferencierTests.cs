/*
 * Checks supplier code mappings on the fixture base. It covers saving and validating
 * MetierRefMapping rows, listing them in the supplier mapping window, and brand imports whose
 * unmapped codes ask for mapping screens before FinEnregistrement writes labels. Every instance
 * points RepMetier.Comportement.SchemaPool at the fixture's pool; the suppliers, brands, settings
 * 61 to 63 and three mapping rows are seeded only once. The tests share that base, so rows saved
 * by one test are visible to the next.
 */
using System;
using System.IO;
using norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Importateur;
using piu_Referencier2020.Utilitaire;
using Referencier2020.TableRef;
using RepGestionBase;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Supplier code mapping (024 Referencier2020 with 030's MetierRefMapping) on a booted base:
    /// settings 61 and 62 of supplier 40, setting 63 taking 61's mappings.
    /// </summary>
    [Collection("WinForms")]
    public class P024_ReferencierTests : IClassFixture<BusinessBase>
    {
        private readonly BusinessBase _Db;

        public P024_ReferencierTests(BusinessBase db)
        {
            _Db = db;
            // Set before the seed check, so it holds even when the rows already exist.
            RepMetier.Comportement.SchemaPool = db.Daemon.SqlPool;
            if (Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM param_referencier WHERE no_param_referencier = 61")) > 0)
                return;
            // Row 71 maps NK to supplier 50 under setting 62, row 72 is a kind 12 code E24 of
            // setting 61, and row 73 maps NK to brand 55 under 61. Setting 63 takes its mappings
            // from 61 through no_mappage_referencier.
            db.Scalar("INSERT INTO fournisseur (no_fournisseur, nom) VALUES (40, 'Tissages'), (50, 'Nordik'), (51, 'Sud'); INSERT INTO marque (no_marque, libelle) VALUES (55, 'nk'), (56, 'zz');" +
                      "INSERT INTO param_referencier (no_param_referencier, no_fournisseur, libelle, donneexml, no_mappage_referencier) VALUES (61, 40, 'Catalogue été', '', NULL), (62, 40, 'Catalogue hiver', '', NULL), (63, 40, 'Catalogue outlet', '', 61);" +
                      "INSERT INTO ref_mapping (no_ref_mapping, no_param_referencier, typemapping, code_mapping, no_lien, no_fournisseur, no_saison, no_marque) VALUES (71, 62, 14, 'NK', 50, 50, NULL, NULL), (72, 61, 12, 'E24', 1, NULL, 1, NULL), (73, 61, 10, 'NK', 55, NULL, NULL, 55)");
            db.Daemon.SqlPool.ReloadSchema(30000);
        }

        private static MetierRefMapping Mapping(long referencier, string code, long? lien)
        {
            var mapping = new MetierRefMapping(MetierRefMapping.TypeRefMapping.FOURNISSEUR) { NoParamReferencier = referencier, CodeMapping = code };
            // NoLien is left unset for a null link, so a mapping without its link can be built.
            if (lien != null)
                mapping.NoLien = lien.Value;
            return mapping;
        }

        class Fournisseurs : RefFournisseur
        {
            /// <summary>
            /// Gives the test the window's browse field, so it can count the listed rows.
            /// </summary>
            public Browse.Browse Liste { get { return browse; } }
        }

        [Fact]
        public void AMappingRowIsSavedAndListedUnderItsKindOnly()
        {
            using (var ctx = _Db.Context())
            {
                MetierRefMapping mapping = Mapping(61, " NK ", 50);
                // The code is passed with surrounding spaces, yet the row read back holds NK, so
                // it is saved trimmed. The FOURNISSEUR kind is written as typemapping 14.
                Assert.True(mapping.CheckData(ctx, (s, e) => { }));
                mapping.Sauvegarde(ctx);
            }
            // The link is also the supplier column the mapping screen joins on.
            Assert.Equal("61:14:NK:50:50", _Db.Scalar("SELECT no_param_referencier || ':' || typemapping || ':' || code_mapping || ':' || no_lien || ':' || no_fournisseur FROM ref_mapping WHERE typemapping = 14 AND no_param_referencier = 61"));

            var before = LienSGBDM.SGBDM.ListeConnexions;
            LienSGBDM.SGBDM.ListeConnexions = _Db.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams(), () =>
                {
                    using (var window = new Fournisseurs())
                    {
                        AvForm.WindowsManager.Manager.MainWindow = window;
                        // As the import opens it: the setting first, then the window.
                        window.Filtre("61");
                        window.Show();
                        // Waits for the first row, then counts. The new NK row of 61 and row 71 of
                        // 62 are kind 14; rows 72 and 73 are of other kinds and stay out.
                        UiTest.PumpUntil(() => window.Liste.Items.Count > 0);
                        // The supplier codes of both settings are listed, not the season code of setting 61.
                        Assert.Equal(2, window.Liste.Items.Count);
                    }
                });
            }
            finally { LienSGBDM.SGBDM.ListeConnexions = before; }
        }

        [Fact]
        public void ACodeAlreadyMappedInTheSettingOrEmptyOrWithoutItsLinksIsRefused()
        {
            using (var ctx = _Db.Context())
            {
                var errors = new System.Collections.Generic.List<int>();
                // Row 71 already maps NK under setting 62 for the supplier kind, so only
                // CodeDejaExistant is reported.
                Assert.False(Mapping(62, "NK", 51).CheckData(ctx, (s, e) => errors.Add(e.Erreur)));
                Assert.Equal(new[] { (int)MetierRefMapping.CheckDataEnError.CodeDejaExistant }, errors);

                // A code mapped for another kind of reference is free.
                Assert.Empty(Mapping(61, "E24", 51).CheckData(ctx));

                errors.Clear();
                // An empty mapping reports every failing check, codes 1, 3 and 4, to the callback
                // rather than stopping at the first.
                Assert.False(new MetierRefMapping(MetierRefMapping.TypeRefMapping.FOURNISSEUR).CheckData(ctx, (s, e) => errors.Add(e.Erreur)));
                Assert.Equal(new[] { 1, 3, 4 }, errors);
            }
        }
    
        /// <summary>
        /// Brand settings: the code in column 1, the label in characters 1 to 12 of column 2, a
        /// header line.
        /// </summary>
        private static IMarque Marques(string fichier, string contenu, string referencier = "61")
        {
            File.WriteAllText(fichier, contenu);
            var options = new OptionImp();
            options[TImp.MARQUE].InfoChamps.Add(new InfoChamp { Nom = "Code", Colonne = 1 });
            options[TImp.MARQUE].InfoChamps.Add(new InfoChamp { Nom = "Libelle", Colonne = 2, Debut = 1, Fin = 12 });
            options[TImp.MARQUE].InfoParams.Add(new InfoParam { OptionImportion = "LigneEntete", Donnee = true });
            // The options go through their XML form and back, as they would when an import reads
            // them from param_referencier.
            OptionImp lue = TemplateObjet.SerializableXml<OptionImp>.LoadFromXML(options.ToXml());
            return new IMarque(new IEClient("Catalogue été"), null, lue, referencier);
        }

        [Fact]
        public void AnImportRunsItsExtractorOnAFileAndWritesTheLabelsOnceItsCodesAreMapped()
        {
            string fichier = Path.GetTempFileName();
            try
            {
                // Worked label: characters 1 to 12 of Nordik Sport - été give Nordik Sport, while
                // Zazou is shorter and kept whole. The blank line gives no warning, as asserted
                // below.
                IMarque import = Marques(fichier, "code;libelle\nNK;Nordik Sport - été\n\nZZ;Zazou\n");
                using (var ctx = _Db.Context())
                {
                    import.Importer(fichier, ctx);
                    // ZZ has no mapping yet: the brand mapping screen is to open.
                    Assert.Equal(MetierRefMapping.TypeRefMapping.MARQUE, Assert.Single(import.GetOpens()));

                    MetierRefMapping zz = new MetierRefMapping(MetierRefMapping.TypeRefMapping.MARQUE) { NoParamReferencier = 61, CodeMapping = "ZZ", NoLien = 56 };
                    zz.Sauvegarde(ctx);
                    // Once ZZ is mapped to brand 56, asking again with the context and true finds
                    // nothing left to open.
                    Assert.Empty(import.GetOpens(ctx, true));

                    import.FinEnregistrement(ctx);
                }
                // The labels land on the mapped brands: 55 from NK and 56 from ZZ, in brand-number
                // order.
                Assert.Equal("Nordik Sport|Zazou", _Db.Scalar("SELECT string_agg(libelle, '|' ORDER BY no_marque) FROM marque WHERE no_marque IN (55, 56)"));
                Assert.False(import.IExtracteur.GetULogInfo().HasWarning);
            }
            finally { File.Delete(fichier); }
        }

        [Fact]
        public void ASettingThatNamesAMappingSettingReadsThatOnesMappings()
        {
            string fichier = Path.GetTempFileName();
            try
            {
                IMarque import = Marques(fichier, "code;libelle\nNK;Nordik\n", "63");
                using (var ctx = _Db.Context())
                    import.Importer(fichier, ctx);
                // Setting 63 has no mapping rows of its own, yet NK resolves through 61's row 73,
                // so nothing opens.
                Assert.Empty(import.GetOpens());
                // The mapping screens are opened on setting 61.
                Assert.Equal("61", import.NoMappageReferencier);
            }
            finally { File.Delete(fichier); }
        }

        [Fact]
        public void ALineWithoutCodeOrACodeLeftUnmappedIsSkippedWithAWarning()
        {
            string fichier = Path.GetTempFileName();
            try
            {
                // The first data line has no code, and QQ has no mapping in setting 61.
                // FinEnregistrement still runs, writes neither label and logs a warning.
                IMarque import = Marques(fichier, "code;libelle\n;Sans code\nQQ;Quiquoi\n");
                using (var ctx = _Db.Context())
                {
                    import.Importer(fichier, ctx);
                    import.FinEnregistrement(ctx);
                }
                Assert.True(import.IExtracteur.GetULogInfo().HasWarning);
                Assert.Equal(0L, _Db.Scalar("SELECT count(*) FROM marque WHERE libelle IN ('Sans code', 'Quiquoi')"));
            }
            finally { File.Delete(fichier); }
        }
    }
}
