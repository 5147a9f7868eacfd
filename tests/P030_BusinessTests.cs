using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using norroZo;
using norroZo.Utilitaire;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using norteRo.Utilitaire;
using RepGestionBase;
using RepMetier;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The business classes the upgrade steps call (030 norteRo, 033 norroZo), each through the
    /// step's own use of it, on the base of P030_033_BusinessCoreTests with the columns of
    /// P030_Business.sql and the sale-plan tables of the step's script.
    /// </summary>
    [Collection("RepMetier")]
    public class P030_BusinessTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        private static readonly HashSet<string> _Prepared = new HashSet<string>();
        private readonly P030_033_BusinessCoreTests.Database _Db;

        public P030_BusinessTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
            Comportement.SchemaPool = db.Daemon.SqlPool;
            lock (_Prepared)
            {
                if (_Prepared.Add(db.Name))
                {
                    db.Scalar(Resource(typeof(P030_BusinessTests).Assembly, "P030_Business.sql"));
                    db.Scalar(Resource(typeof(ReplicationDaemon).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.V3.Pegase.Solde_3_50.sql"));
                    db.Daemon.SqlPool.ReloadSchema(30000);
                }
            }
        }

        private static string Resource(System.Reflection.Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void PhoneFormatsOfTheCountriesGiveThePatternsNumbersAreCheckedWith()
        {
            _Db.Scalar("INSERT INTO pays (no_pays, pays, iso_3166a2, phone_prefix, formattel, formattelmobile, regextel1) VALUES " +
                       "(327680, 'belgique', 'be', '+32', '+32 ? CC CC CC CC', '+32 4[5|6|7|8|9]C CC CC CC', NULL), " +
                       "(3768320, 'togo', 'tg', '+228', '+228 [22/9C] CC CC CC', '', '^togo$')");
            using (var ctx = _Db.Context())
            {
                // As pays_10_00 does for each country, once pays_8_06 gave them their formats.
                foreach (long no in new long[] { 327680, 3768320 })
                {
                    MetierPays pays = MetierPays.LoadFromPays(ctx, no);
                    pays.CalCulRegEx();
                    pays.Sauvegarde(ctx);
                }
                Assert.Equal(327680, MetierPays.GetPaysByISO3166a2(ctx, "BE").GetNoPays());
                Assert.Null(MetierPays.GetPaysByISO3166a2(ctx, "ZZ"));
            }

            Assert.Equal(@"^((0|\+32|0032)4[56789][0-9]{7})$ ^((0|\+32|0032)[0-9]?[0-9]{8})$", _Db.Scalar("SELECT regextel1 || ' ' || regextel2 FROM pays WHERE no_pays = 327680"));
            // An empty mobile format leaves the mobile pattern as it was.
            Assert.Equal(@"^togo$ ^((0|\+228|00228)(22|9[0-9])[0-9]{6})$", _Db.Scalar("SELECT regextel1 || ' ' || regextel2 FROM pays WHERE no_pays = 3768320"));
        }

        [Fact]
        public void ImportedLabelTemplatesAreStoredInLowerCaseSoTheLaterStepsFindThem()
        {
            const string file = "<EtiquettesImport><Etiquette Libelle=\"Etiquette client par défaut\" TypeEtiquette=\"Client\"><Etiquettes><Normal /></Etiquettes></Etiquette>" +
                                "<Etiquette Libelle=\"Zone\" TypeEtiquette=\"2\"><Etiquettes /></Etiquette></EtiquettesImport>";
            using (var ctx = _Db.Context())
            {
                // As Etiquette_8_01 imports its embedded file; Etiquette_4_06 then finds the
                // customer label by its lower-case name and changes its layout.
                MetierEtiquettes.Importation(ctx, new MemoryStream(Encoding.UTF8.GetBytes(file)));
                string no = Convert.ToString(_Db.Scalar("SELECT no_etiquette FROM etiquette WHERE libelle = 'etiquette client par défaut'"));
                MetierEtiquettes etiquette = MetierEtiquettes.LoadFromEtiquettes(ctx, no);
                Assert.False(etiquette.IsCreation());
                etiquette.SetEtiquettesXmlDef("<Etiquettes><Solde /></Etiquettes>");
                etiquette.Sauvegarde(ctx, false);
            }

            Assert.Equal("etiquette client par défaut:1:<Etiquettes><Solde /></Etiquettes>|zone:2:<Etiquettes />",
                _Db.Scalar("SELECT string_agg(libelle || ':' || typeetiquette || ':' || xml_def, '|' ORDER BY typeetiquette) FROM etiquette"));
        }

        [Fact]
        public void OldClearancePricesBecomeASalePlanOfTheCheckedStoresCriterionByCriterion()
        {
            _Db.Scalar("INSERT INTO modele (no_modele, code_modele) VALUES (700, 'pull'); INSERT INTO critmod (no_critmod, no_modele) VALUES (710, 700), (711, 700);" +
                       "INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, pva) VALUES (720, 710, 1, 1001, 50), (721, 710, 2, 1002, 40), (722, 711, 1, 1001, 30), (723, 711, 1, 1003, 30);" +
                       "INSERT INTO entsol (no_entsol, libelle, date_debut, date_fin) VALUES (950, '', '2024-01-10', '2024-02-10');" +
                       "INSERT INTO prix_solde (no_prix_solde, no_entsol, no_article, pvs) VALUES (951, 950, 720, 25), (952, 950, 721, 30), (953, 950, 722, 35), (954, 950, 723, 20)");
            // As Solde_3_50 converts each plan through the daemon's own ConverteSolde: stores 1001
            // and 1002 checked, 1003 left out, then the criteria whose sale prices are below pva.
            Type converte = typeof(ReplicationDaemon).Assembly.GetType("RepDaemon.Utilitaires.MiseAJour.ConverteSolde");
            using (var ctx = _Db.Context())
            using (var conversion = _Db.Context())
            {
                var plan = (MetierSolde)converte.GetMethod("CreateConverteSolde").Invoke(null, new object[] { ctx });
                plan.SetSoldeEnteteCode("h24");
                plan.SetSoldeEnteteNDemarque(1);
                plan.SetEnteteSoldeDateDebut(new DateTime(2024, 1, 10));
                plan.SetEnteteSoldeDateFin(new DateTime(2024, 2, 10));
                plan.SetSoldeEnteteLibelle("Numéro 5");
                foreach (long magasin in new long[] { 1001, 1002 })
                    plan.SetMagasinCheck(plan.AddMagasin(magasin), true);
                plan.AddMagasin(1003);
                Assert.Null(plan.AddMagasin(9999));
                converte.GetMethod("Convert").Invoke(plan, new object[] { conversion, new List<long> { 710, 711 }, "950" });
            }

            Assert.Equal("h24:numéro 5:1", _Db.Scalar("SELECT string_agg(code || ':' || libelle || ':' || ndemarque, ',') FROM soldeentete"));
            Assert.Equal("1001:2024-01-10:2024-02-10,1002:2024-01-10:2024-02-10", _Db.Scalar("SELECT string_agg(m.no_magasin || ':' || m.date1 || ':' || m.date_fin, ',' ORDER BY m.no_magasin) FROM soldemagasin AS m JOIN soldeentete USING (no_soldeentete)"));
            // pvs1 and the rate taken off pva; 722 is not below its pva, 723's store is not in the plan.
            Assert.Equal("720:1001:25.0000:50.0000,721:1002:30.0000:25.0000", _Db.Scalar("SELECT string_agg(p.no_article || ':' || m.no_magasin || ':' || p.pvs1 || ':' || p.p1, ',' ORDER BY p.no_article) FROM soldeprix AS p JOIN soldemagasin AS m USING (no_soldemagasin)"));
        }

        [Fact]
        public void ShowroomViewsSumTheOrdersAndTheStockAsItWasAtTheEndOfTheAnalysis()
        {
            _Db.Scalar("INSERT INTO collection (no_collection, no_saison, date_debut, analysedatedebut, analysedatefin) VALUES (1, 3, '2024-01-01', '2024-01-01', '2024-03-31');" +
                       "INSERT INTO classification (no_classification, no_classificationlien, t_niveau) VALUES (2, NULL, 1), (20, 2, 2);" +
                       "INSERT INTO modele (no_modele, code_modele, no_marque, no_classification) VALUES (800, 'veste', 4, 20); INSERT INTO critmod (no_critmod, no_modele, no_saison) VALUES (810, 800, 3);" +
                       "INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, stock, pamp) VALUES (820, 810, 1, 1001, 10, 2);" +
                       "INSERT INTO entcde (no_entcde, no_collection, no_magasin, maj, annulation) VALUES (830, 1, 1001, 2, false), (832, 1, 1001, 2, true);" +
                       "INSERT INTO ligcde (no_ligcde, no_entcde, no_critmod, qt_cde) VALUES (831, 830, 810, 5), (833, 832, 810, 7);" +
                       "INSERT INTO entmvt (no_entmvt, no_collection, no_magasin, maj, flag_type, date_ent) VALUES (840, 1, 1001, 2, 0, '2024-02-01');" +
                       "INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, qt_liv) VALUES (841, 840, 810, 3); INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pa) VALUES (842, 841, 820, 3, 2);" +
                       "INSERT INTO ligvte (no_ligvte) VALUES (860); INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, maj, date_vte) VALUES (850, 860, 820, 1, 2, 2, '2024-04-05')");
            // As the delayed step diffmaterielle_13_03 builds them.
            using (var ctx = _Db.Context())
                MaterialView.traitement(ctx);

            Assert.Equal(6L, _Db.Scalar("SELECT count(*) FROM pg_matviews WHERE matviewname LIKE '\\_view\\_showroom%'"));
            // The cancelled order is left out; the classification is the model's parent one.
            Assert.Equal("1:5:2", _Db.Scalar("SELECT countref || ':' || qt_cde || ':' || no_classification FROM _view_showroom_commande_N_Cde WHERE no_magasin = 1001 AND no_marque = 4"));
            // The sale after the end of the analysis is put back into the stock.
            Assert.Equal("11:22", _Db.Scalar("SELECT stock::int || ':' || pastock::int FROM _view_showroom_Hierarchie_stock WHERE no_magasin = 1001 AND no_marque = 4"));
        }

        [Fact]
        public void APhotoKeptInTheBaseIsServedAsAFileAndItsThumbnailIsMadeFromIt()
        {
            string zone = Path.Combine(Path.GetTempPath(), "p030_" + Guid.NewGuid().ToString("N"));
            _Db.Daemon.Config.ZonePath = zone;
            string png;
            using (var image = new System.Drawing.Bitmap(300, 150))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = Convert.ToBase64String(stream.ToArray());
            }
            _Db.Scalar("INSERT INTO photo (no_photo, data) VALUES (16390, '" + png + "')");
            try
            {
                using (var ctx = new ContexteReplicateur(_Db.Daemon.CreateTraitment(LoadResources.LString.From("test")), new RepEnvironment(_Db.Daemon) { NUR = 5, IsTLR = true }))
                {
                    // As Medias.FetchPhoto serves it on the TLR: the original from the base's data,
                    // then a thumbnail from the original file.
                    string original = MetierSequencePhoto.GetPhotoFile(ctx, 16390, RepCommon.PhotoSize.ORIGINAL);
                    Assert.Equal(Path.Combine(zone, "medias", "photos", "1", "6", "3", "9", "0", "16390.png"), original);
                    Assert.Equal(Convert.FromBase64String(png), File.ReadAllBytes(original));
                    Assert.Equal("", _Db.Scalar("SELECT data FROM photo WHERE no_photo = 16390"));

                    string small = MetierSequencePhoto.GetPhotoFile(ctx, 16390, RepCommon.PhotoSize.SMALL);
                    Assert.Contains(Path.Combine("web-cache", "medias", "photos", "128x128"), small);
                    using (var thumbnail = System.Drawing.Image.FromFile(small))
                        Assert.True(thumbnail.Width <= 128 && thumbnail.Height <= 128);
                }
            }
            finally
            {
                if (Directory.Exists(zone))
                    Directory.Delete(zone, true);
            }
        }
    }
}
