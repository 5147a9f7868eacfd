using System;
using System.IO;
using System.Linq;
using NetworkLayer.Utilitaires;
using Npgsql;
using Objectif;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Sales targets (J31) saved through the replication and read back, on a database of its own
    /// (baseSOS.sql and P025_Objectif.sql) on the server named by PGHOST, PGPORT and PGUSER.
    /// </summary>
    public class P025_ObjectifTests : IDisposable
    {
        private readonly string _Name = "repdaemon_test_" + Guid.NewGuid().ToString("N");

        public P025_ObjectifTests()
        {
            Execute("postgres", "CREATE DATABASE " + _Name);
            Execute(_Name, Resource(typeof(ContexteMetier).Assembly, "RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.baseSOS.sql"));
            Execute(_Name, Resource(typeof(P025_ObjectifTests).Assembly, "P025_Objectif.sql"));
        }

        private static string Resource(System.Reflection.Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }

        private static NpgsqlConnection Open(string database)
        {
            var url = new VNWURL();
            url.Protocol = "postgres";
            url.Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
            url.Port = ushort.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
            url.User = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
            url.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "";
            url.Path = database;
            var conn = StringSQL.CreateConnection(url);
            conn.Open();
            return conn;
        }

        private static void Execute(string database, string sql)
        {
            using (var conn = Open(database))
            using (var command = new NpgsqlCommand(sql, conn))
                command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Execute("postgres", "DROP DATABASE " + _Name + " WITH (FORCE)");
        }

        [Fact]
        public void AStoreTargetAndItsSalespersonTargetsAreSavedAndReadBack()
        {
            var day = new DateTime(2024, 3, 15);
            using (var conn = Open(_Name))
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), new RepEnvironment(null) { NUR = 5 }, conn))
            {
                var magasin = new ManageObjectifs(ManageObjectifs.TypesObjectif.Magasin);
                magasin.GetGroupe("16384").GetObjectif(day).ModifierObjectif(1500.555m);
                magasin.Sauvegarde(ctx);
                var vendeurs = new ManageObjectifs(ManageObjectifs.TypesObjectif.Vendeur);
                vendeurs.GetGroupe("7").GetObjectif(day).ModifierObjectif(600);
                vendeurs.GetGroupe("8").GetObjectif(day).ModifierObjectif(900);
                vendeurs.Sauvegarde(ctx);

                magasin.Load(ctx, day, day);
                vendeurs.Load(ctx, day, day);
                Assert.Equal(1500.56m, magasin.GetGroupe("16384").GetObjectif(day).ObjectifToDo);
                Assert.Equal(1500m, vendeurs.Groupes.Sum(g => g.ObjectifToDo));
                Assert.False(vendeurs.GetGroupe("8").GetObjectif(day).HasBeenModified);

                // A target read back is updated in its row, not added again.
                vendeurs.GetGroupe("8").GetObjectif(day).ModifierObjectif(950);
                vendeurs.Sauvegarde(ctx);
                vendeurs.Load(ctx, day, day);
                Assert.Equal(new[] { 600m, 950m }, vendeurs.Groupes.Select(g => g.ObjectifToDo).ToArray());
                Assert.Equal(2L, ctx.SqlGet<long>("SELECT count(*) FROM objectifs_vendeur"));
            }
        }
    }
}
