/*
 * Runs business classes on the shared base of P030_033_BusinessCoreTests.Database. Each test seeds
 * rows with raw SQL through _Db.Scalar, drives a business class through a context from
 * _Db.Context(), then checks the outcome with SQL on the same base. The constructor points the
 * static Comportement.SchemaPool at the daemon's pool before any test body runs. The RepMetier
 * collection keeps these tests from running in parallel with the other classes of that collection.
 */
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
    /// step's own use of it, on the base of P030_033_BusinessCoreTests.
    /// </summary>
    [Collection("RepMetier")]
    public class P030_BusinessTests : IClassFixture<P030_033_BusinessCoreTests.Database>
    {
        private readonly P030_033_BusinessCoreTests.Database _Db;

        public P030_BusinessTests(P030_033_BusinessCoreTests.Database db)
        {
            _Db = db;
            // SchemaPool is static and so shared by every instance; it is set again to this base's
            // pool each time a test class instance is built.
            Comportement.SchemaPool = db.Daemon.SqlPool;
        }

        [Fact]
        public void PhoneFormatsOfTheCountriesGiveThePatternsNumbersAreCheckedWith()
        {
            // In these formats C stands for one digit ([0-9]), ? for an optional digit, and [4|5]
            // or [22/9C] for alternatives, as the expected patterns below show. Belgium's fixed
            // format has no pattern yet, and Togo already holds a regextel1 of its own.
            _Db.Scalar("INSERT INTO pays (no_pays, pays, iso_3166a2, phone_prefix, formattel, formattelmobile, regextel1) VALUES " +
                       "(327680, 'belgique', 'be', '+32', '+32 ? CC CC CC CC', '+32 4[5|6|7|8|9]C CC CC CC', NULL), " +
                       "(3768320, 'togo', 'tg', '+228', '+228 [22/9C] CC CC CC', '', '^togo$')");
            using (var ctx = _Db.Context())
            {
                // As pays_10_00 does for each country, once pays_8_06 gave them their formats.
                foreach (long no in new long[] { 327680, 3768320 })
                {
                    MetierPays pays = MetierPays.LoadFromPays(ctx, no);
                    // CalCulRegEx fills the patterns in memory (regextel1 from the mobile format,
                    // regextel2 from the fixed one) and Sauvegarde writes them, so both calls are
                    // needed in this order.
                    pays.CalCulRegEx();
                    pays.Sauvegarde(ctx);
                }
                // "BE" finds the row stored as 'be', so the lookup ignores case; an unknown code
                // gives null rather than an exception.
                Assert.Equal(327680, MetierPays.GetPaysByISO3166a2(ctx, "BE").GetNoPays());
                Assert.Null(MetierPays.GetPaysByISO3166a2(ctx, "ZZ"));
            }

            // Worked through: the prefix +32 becomes (0|\+32|0032), accepting the national 0, the
            // + form and the 00 form. "4[5|6|7|8|9]C CC CC CC" becomes 4[56789][0-9]{7}, and "? CC
            // CC CC CC" becomes [0-9]?[0-9]{8}.
            Assert.Equal(@"^((0|\+32|0032)4[56789][0-9]{7})$ ^((0|\+32|0032)[0-9]?[0-9]{8})$", _Db.Scalar("SELECT regextel1 || ' ' || regextel2 FROM pays WHERE no_pays = 327680"));
            // An empty mobile format leaves the mobile pattern as it was.
            Assert.Equal(@"^togo$ ^((0|\+228|00228)(22|9[0-9])[0-9]{6})$", _Db.Scalar("SELECT regextel1 || ' ' || regextel2 FROM pays WHERE no_pays = 3768320"));
        }

        [Fact]
        public void ImportedLabelTemplatesAreStoredInLowerCaseSoTheLaterStepsFindThem()
        {
            // Two templates with mixed-case names, one with the named type Client and a layout,
            // the other with numeric type 2 and an empty layout.
            const string file = "<EtiquettesImport><Etiquette Libelle=\"Etiquette Client Essai\" TypeEtiquette=\"Client\"><Etiquettes><Normal /></Etiquettes></Etiquette>" +
                                "<Etiquette Libelle=\"Zone Essai\" TypeEtiquette=\"2\"><Etiquettes /></Etiquette></EtiquettesImport>";
            using (var ctx = _Db.Context())
            {
                // As Etiquette_8_01 imports its embedded file; Etiquette_4_06 then finds the
                // customer label by its lower-case name and changes its layout.
                MetierEtiquettes.Importation(ctx, new MemoryStream(Encoding.UTF8.GetBytes(file)));
                // The query uses the lower-case name; had the import kept the case, it would find
                // no row.
                string no = Convert.ToString(_Db.Scalar("SELECT no_etiquette FROM etiquette WHERE libelle = 'etiquette client essai'"));
                MetierEtiquettes etiquette = MetierEtiquettes.LoadFromEtiquettes(ctx, no);
                // IsCreation being false shows an existing row was loaded, so Sauvegarde updates
                // that row rather than adding one.
                Assert.False(etiquette.IsCreation());
                etiquette.SetEtiquettesXmlDef("<Etiquettes><Solde /></Etiquettes>");
                etiquette.Sauvegarde(ctx, false);
            }

            // Ordered by typeetiquette: the type Client was stored as 1 and "2" as 2, and only the
            // customer label carries the replaced layout.
            Assert.Equal("etiquette client essai:1:<Etiquettes><Solde /></Etiquettes>|zone essai:2:<Etiquettes />",
                _Db.Scalar("SELECT string_agg(libelle || ':' || typeetiquette || ':' || xml_def, '|' ORDER BY typeetiquette) FROM etiquette WHERE libelle LIKE '% essai'"));
        }

        [Fact]
        public void ShowroomViewsSumTheOrdersAndTheStockAsItWasAtTheEndOfTheAnalysis()
        {
            // One model in store 1001 has stock 10 at average cost 2, with an analysis period from
            // 2024-01-01 to 2024-03-31. Orders 830 (5) and 832 (7, cancelled) are entered. A
            // delivery of 3 falls inside the period and a cancelled delivery of 4 after it. A sale
            // of 1 falls on 2024-04-05, after the period.
            _Db.Scalar("INSERT INTO saison (no_saison) VALUES (3); INSERT INTO marque (no_marque) VALUES (4); INSERT INTO libtaille (no_libtaille) VALUES (1);" +
                       "INSERT INTO collection (no_collection, no_saison, date_debut, analysedatedebut, analysedatefin) VALUES (1, 3, '2024-01-01', '2024-01-01', '2024-03-31');" +
                       "INSERT INTO classification (no_classification, no_classificationlien, t_niveau) VALUES (2, NULL, 1), (20, 2, 2);" +
                       "INSERT INTO modele (no_modele, code_modele, no_marque, no_classification) VALUES (800, 'veste', 4, 20); INSERT INTO critmod (no_critmod, no_modele, no_saison) VALUES (810, 800, 3);" +
                       "INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, std, pamp) VALUES (820, 810, 1, 1001, 10, 2);" +
                       "INSERT INTO entcde (no_entcde, datevaleur, no_collection, no_magasin, maj, annulation) VALUES (830, '2024-01-05', 1, 1001, 2, false), (832, '2024-01-05', 1, 1001, 2, true);" +
                       "INSERT INTO ligcde (no_ligcde, no_entcde, no_critmod, qt_cde) VALUES (831, 830, 810, 5), (833, 832, 810, 7);" +
                       "INSERT INTO entmvt (no_entmvt, datevaleur, no_collection, no_magasin, maj, flag_type, date_ent) VALUES (840, '2024-02-01', 1, 1001, 2, 0, '2024-02-01');" +
                       "INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, qt_liv) VALUES (841, 840, 810, 3); INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pa) VALUES (842, 841, 820, 3, 2);" +
                       "INSERT INTO entmvt (no_entmvt, datevaleur, no_collection, no_magasin, maj, flag_type, date_ent, annulation) VALUES (843, '2024-04-10', 1, 1001, 2, 0, '2024-04-10', true);" +
                       "INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, qt_liv) VALUES (844, 843, 810, 4); INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pa) VALUES (845, 844, 820, 4, 2);" +
                       "INSERT INTO entvte (no_entvte, no_magasin, datecreate) VALUES (861, 1001, '2024-04-05'); INSERT INTO ligvte (no_ligvte, no_entvte) VALUES (860, 861); INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, maj, date_vte) VALUES (850, 860, 820, 1, 2, 2, '2024-04-05')");
            // As the delayed step diffmaterielle_13_03 builds them.
            using (var ctx = _Db.Context())
                MaterialView.traitement(ctx);

            // Six materialised views whose names start with _view_showroom; the backslashes make
            // LIKE match the underscores literally.
            Assert.Equal(6L, _Db.Scalar("SELECT count(*) FROM pg_matviews WHERE matviewname LIKE '\\_view\\_showroom%'"));
            // The cancelled order is left out; the classification is the model's parent one.
            Assert.Equal("1:5:2", _Db.Scalar("SELECT countref || ':' || qt_cde || ':' || no_classification FROM _view_showroom_commande_N_Cde WHERE no_magasin = 1001 AND no_marque = 4"));
            // The sale after the end of the analysis is put back into the stock; the cancelled
            // delivery after it is taken off neither the quantity nor the value.
            Assert.Equal("11:22", _Db.Scalar("SELECT stock::int || ':' || pastock::int FROM _view_showroom_Hierarchie_stock WHERE no_magasin = 1001 AND no_marque = 4"));
        }

        [Fact]
        public void APhotoKeptInTheBaseIsServedAsAFileAndItsThumbnailIsMadeFromIt()
        {
            // A zone folder of its own is set as the daemon's ZonePath so the photo files land
            // there, and the finally block deletes it whatever the outcome.
            string zone = Path.Combine(Path.GetTempPath(), "p030_" + Guid.NewGuid().ToString("N"));
            _Db.Daemon.Config.ZonePath = zone;
            string png;
            using (var image = new System.Drawing.Bitmap(300, 150))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // The photo row holds the PNG as base64 text in its data column.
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
                    // The photo number is split into one folder per digit: 16390 gives
                    // 1/6/3/9/0/16390.png under zone/medias/photos.
                    Assert.Equal(Path.Combine(zone, "medias", "photos", "1", "6", "3", "9", "0", "16390.png"), original);
                    Assert.Equal(Convert.FromBase64String(png), File.ReadAllBytes(original));
                    // Once the original file is written, the data column is emptied, so the photo
                    // then lives only in the file.
                    Assert.Equal("", _Db.Scalar("SELECT data FROM photo WHERE no_photo = 16390"));

                    string small = MetierSequencePhoto.GetPhotoFile(ctx, 16390, RepCommon.PhotoSize.SMALL);
                    // The small size goes into a 128x128 folder under web-cache; the 300x150
                    // source is scaled to fit within 128 on each side.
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
