using System.Linq;
using norteRo.Metier.Mouvement;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Barcodes of a model's sizes entered through MetierGencod, on the booted base of
    /// BusinessBase, each test with a model of its own in a size grid (S, M and a blank column).
    /// </summary>
    [Collection("BusinessBase")]
    public class P030_GencodTests
    {
        private readonly BusinessBase _Base;

        public P030_GencodTests(BusinessBase b)
        {
            _Base = b;
        }

        /// <summary>Model no, its criterion no + 16384, its sizes S no + 32768 and M no + 49152 in grid no + 65536.</summary>
        private long Modele(long no, string code)
        {
            _Base.Scalar($@"INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({no + 65536}, 'grille {code}');
                INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({no + 32768}, {no + 65536}, 'S', 1), ({no + 49152}, {no + 65536}, 'M', 2), ({no + 81920}, {no + 65536}, '.', 3);
                INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille) VALUES ({no}, '{code}', 'veste', {no + 65536});
                INSERT INTO critmod (no_critmod, no_modele, code, libelle, no_niveau1, no_niveau2, no_niveau3, no_niveau4) VALUES ({no + 16384}, {no}, '{code}-B', 'bleu', 16384, 16384, 16384, 16384)");
            return no;
        }

        private string Gencods(long critmod)
        {
            return _Base.Scalar($"SELECT string_agg(lt.libelle || '=' || co.code, ',' ORDER BY lt.ordre) FROM critcode AS cc JOIN code AS co ON (co.no_code = cc.no_code) JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) WHERE cc.no_critmod = {critmod} AND co.type = 1") as string;
        }

        [Fact]
        public void APageOfTheModelsSizesGetsATypedAndACalculatedBarcode()
        {
            long no = Modele(11468800, "VESTE");
            using (var ctx = _Base.Context())
            {
                var modele = new MetierModele();
                modele.Load(ctx, no);
                var gencod = MetierGencod.AddGencod(ctx, modele);
                var crit = modele.GetCritMods().Single();
                // One entry for each labelled size of the grid: S and M, not the blank column.
                var page = gencod.AddPageGencod(crit, false);
                Assert.Equal(new long?[] { no + 32768, no + 49152 }, page.Select(g => g.Taille.No_LibTaille));
                page[0].Gencod = "3760000000011";
                // M gets a code of the in-store range; its empty entry of the page is not saved.
                gencod.AddGencodAutoCalcul(crit, page[1].Taille, "2990");
                Assert.Empty(gencod.CheckData(ctx));
                gencod.Sauvegarde(ctx);

                Assert.Equal("S=3760000000011,M=2990000000019", Gencods(no + 16384));
                // Read back, the model's codes make one page in the order of its sizes.
                var pages = MetierGencod.AddGencod(ctx, modele).GetGencod(false);
                Assert.Equal(new[] { "3760000000011", "2990000000019" }, pages.Single().Value.Single().Select(g => g.Gencod));
            }
        }

        [Fact]
        public void ACodeOfAnotherModelIsRefusedUnlessItMovesAndThenLeavesThatModelsEntry()
        {
            long ancien = Modele(11796480, "ANCIEN"), no = Modele(12124160, "NOUVEAU");
            _Base.Scalar($@"INSERT INTO code (no_code, code, type) VALUES (12451840, '3760000000028', 1);
                INSERT INTO critcode (no_critcode, no_critmod, no_libtaille, no_code) VALUES (12451840, {ancien + 16384}, {ancien + 32768}, 12451840);
                INSERT INTO tmpmodele (no_tmpmodele, no_critmod, modele) VALUES (12451840, {ancien + 16384}, '{{""Tailles"":[{{""Gencod"":""3760000000028""}},{{""Gencod"":""111""}}]}}')");
            using (var ctx = _Base.Context())
            {
                var modele = new MetierModele();
                modele.Load(ctx, no);
                var gencod = MetierGencod.AddGencod(ctx, modele);
                gencod.AddGencod(modele.GetCritMods().Single(), modele.GetTaille(no + 49152), "3760000000028");
                Assert.Equal(new[] { 3 }, gencod.CheckData(ctx));

                gencod = MetierGencod.AddGencod(ctx, modele, true);
                gencod.AddGencod(modele.GetCritMods().Single(), modele.GetTaille(no + 49152), "3760000000028");
                Assert.Empty(gencod.CheckData(ctx));
                gencod.Sauvegarde(ctx);
            }
            // The same code row now belongs to the new model's M, and the old model's entry no longer shows it.
            Assert.Equal("M=3760000000028", Gencods(no + 16384));
            Assert.Null(Gencods(ancien + 16384));
            Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM code WHERE code = '3760000000028'"));
            Assert.Equal(",111", _Base.Scalar("SELECT string_agg(t->>'Gencod', ',') FROM tmpmodele, jsonb_array_elements(modele::jsonb->'Tailles') AS t WHERE no_tmpmodele = 12451840"));
        }
    }
}
