/*
 * Saves one day's target for store 16384 and targets for salespeople 7 and 8 through
 * ManageObjectifs on a replication context. It reloads them and checks the rounding, the cleared
 * modified flag, and that saving a target that was read back updates its row. The constructor adds
 * both salespeople to the fixture's base, and their numbers are the group keys the test passes to
 * GetGroupe.
 */
using System;
using System.Linq;
using Npgsql;
using Objectif;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Sales targets saved through the replication and read back, on a base booted by the
    /// program, with store 16384 and two salespeople.
    /// </summary>
    public class P025_ObjectifTests : IClassFixture<P041_MiseAJourTests.BootedBase>
    {
        private readonly P041_MiseAJourTests.BootedBase _Base;

        public P025_ObjectifTests(P041_MiseAJourTests.BootedBase Base)
        {
            _Base = Base;
            // xUnit builds this class once per test, so this insert runs before each test on the
            // one base the fixture shares, with the fixed numbers 7 and 8.
            _Base.Scalar("INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES (7, 7, 'Martin'), (8, 8, 'Durand')");
        }

        private NpgsqlConnection Open()
        {
            var conn = StringSQL.CreateConnection(P041_MiseAJourTests.BootedBase.Url(_Base.DbName));
            conn.Open();
            return conn;
        }

        [Fact]
        public void AStoreTargetAndItsSalespersonTargetsAreSavedAndReadBack()
        {
            var day = new DateTime(2024, 3, 15);
            using (var conn = Open())
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), new RepEnvironment(null) { NUR = 5 }, conn))
            {
                var magasin = new ManageObjectifs(ManageObjectifs.TypesObjectif.Magasin);
                // The stored target keeps two decimals: 1500.555 is read back below as 1500.56.
                magasin.GetGroupe("16384").GetObjectif(day).ModifierObjectif(1500.555m);
                magasin.Sauvegarde(ctx);
                var vendeurs = new ManageObjectifs(ManageObjectifs.TypesObjectif.Vendeur);
                vendeurs.GetGroupe("7").GetObjectif(day).ModifierObjectif(600);
                vendeurs.GetGroupe("8").GetObjectif(day).ModifierObjectif(900);
                vendeurs.Sauvegarde(ctx);

                // Load goes through the same context, for the range from day to day, and refills
                // the groups the saves came from.
                magasin.Load(ctx, day, day);
                vendeurs.Load(ctx, day, day);
                Assert.Equal(1500.56m, magasin.GetGroupe("16384").GetObjectif(day).ObjectifToDo);
                // 600 plus 900 gives 1500, so summing over Groupes shows that both salespeople
                // came back.
                Assert.Equal(1500m, vendeurs.Groupes.Sum(g => g.ObjectifToDo));
                // A target that was just loaded reports no change, so the 950 set below is the
                // only edit the next save sees.
                Assert.False(vendeurs.GetGroupe("8").GetObjectif(day).HasBeenModified);

                // A target read back is updated in its row, not added again.
                vendeurs.GetGroupe("8").GetObjectif(day).ModifierObjectif(950);
                vendeurs.Sauvegarde(ctx);
                vendeurs.Load(ctx, day, day);
                // The order follows the groups, 7 then 8; 950 shows that salesperson 8's edit was
                // kept.
                Assert.Equal(new[] { 600m, 950m }, vendeurs.Groupes.Select(g => g.ObjectifToDo).ToArray());
                // Two rows after three saves of the same two targets prove that the second save
                // reused the loaded row.
                Assert.Equal(2L, ctx.SqlGet<long>("SELECT count(*) FROM objectifs_vendeur"));
            }
        }
    }
}
