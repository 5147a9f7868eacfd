/*
 * Tests the business-object core on a customer object built here: a family record owning one
 * member record, which owns a list of key rows. A shared fixture boots a base with the service and
 * points the static schema pool at it, so business objects read their tables' fields from that
 * base. Each test builds a MetierFamille, whose NewClass wires the three tables through
 * construction events, then loads, edits, inserts, sorts or checks it. It saves through a
 * replication context and compares the rows in the base and the object's own state afterwards.
 */
using System;
using System.Collections.Generic;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The RepMetier core (CMetier, TClassTable, TClassTables) on a business object made here with
    /// the shape of 028's MetierClient (a family with its member and the member's list of external
    /// keys), as its own business classes are not written yet.
    /// </summary>
    [Collection("RepMetier")]
    public class P043_RepMetierTests : IClassFixture<P043_RepMetierTests.Database>
    {
        /// <summary>
        /// A base booted by the program, with its customer tables, and the service on it.
        /// </summary>
        public class Database : P041_MiseAJourTests.BootedBase
        {
            /// <summary>
            /// Points the static schema pool at this base after reloading it, so the tables built
            /// by MetierFamille know their columns; the test constructor sets it again because the
            /// static is shared across the collection.
            /// </summary>
            public Database()
            {
                // As the service does: business objects take their tables' fields from its base, as
                // the steps put off to after the start leave it.
                Daemon.SqlPool.ReloadSchema(30000);
                Comportement.SchemaPool = Daemon.SqlPool;
            }

            /// <summary>
            /// Every save in these tests goes through a replication context whose environment has
            /// NUR 5; the first test finds that 5 again in the low bits of a number the insert
            /// gave.
            /// </summary>
            public ContexteMetier Context()
            {
                // The caller owns the returned context and disposes it, as the tests do with
                // using.
                return new ContexteReplicateur(Daemon.CreateTraitment(LString.From("test")), new RepEnvironment(Daemon) { NUR = 5 });
            }
        }

        /// <summary>
        /// A customer as MetierClient builds one: the family is read and saved (TypeRW.Read,
        /// TypeInsWrite.Metier), its member is a child table, the member's external keys a list.
        /// </summary>
        class MetierFamille : CMetier
        {
            /// <summary>
            /// Root table of the object, built in NewClass; the member table hangs under it.
            /// </summary>
            private TClassTable _FamilleClient;
            /// <summary>
            /// Taken from the root only after the root exists, because the root's construction
            /// event is what creates the member table.
            /// </summary>
            private TClassTable _Membre;

            /// <summary>
            /// Nullable because a new object has no number until its first save; the second test
            /// reads it after Save to find the member's link.
            /// </summary>
            public long? NoFamille => (long?)_FamilleClient["no_familleclient"];
            public long? NoMembre => (long?)_Membre["no_membre"];
            public string Nom { get => (string)_Membre["nom"]; set => _Membre["nom"] = value; }
            /// <summary>
            /// Looked up on each access; rows loaded from the base and rows added by AddCle share
            /// this one list, in that order.
            /// </summary>
            public TClassTables Cles => _Membre.GetTables("cachemembre");

            /// <summary>
            /// Appends a row to the member's key list and returns it, so a caller can chain more
            /// settings such as an automatic calculation.
            /// </summary>
            public TClassTable AddCle(string prefix, string cle)
            {
                TClassTable row = Cles.AddNewClassTable();
                row["prefix"] = prefix;
                row["cle"] = cle;
                return row;
            }

            /// <summary>
            /// Saves through the base class with its second argument set to true; ListCheckData
            /// runs as part of this, and the fourth test shows a failed check leaves no key row in
            /// the base.
            /// </summary>
            public void Save(ContexteMetier ctx) => Sauvegarde(ctx, true);

            /// <summary>
            /// Maps error code 1 to its message; the fourth test expects that message text in the
            /// exception a failed save throws.
            /// </summary>
            [ErreurAttribut(@"1 : Le nom n'est pas défini")]
            public override List<int> ListCheckData(ContexteMetier ContexteMetier)
            {
                // An empty list lets the save go on; each code added must have a matching
                // ErreurAttribut entry for its message.
                var errors = new List<int>();
                if (string.IsNullOrEmpty(Nom))
                    errors.Add(1);
                return errors;
            }

            /// <summary>
            /// Returns only the root: the member and its key list are created inside the root's
            /// construction event, not listed here.
            /// </summary>
            protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
            {
                // Building the root fires Ref_FamilleClient's construction event, which adds the
                // member table under it.
                _FamilleClient = new TClassTable(Parent, new Ref_FamilleClient(), ContexteCMetier);
                _Membre = _FamilleClient.GetTable("membre");
                return new[] { _FamilleClient };
            }

            class Ref_FamilleClient : TRefTable
            {
                public Ref_FamilleClient() : base("familleclient")
                {
                    // Read and saved through the business object, not written straight to the
                    // base.
                    TypeRW = TypeRW.Read;
                    TypeInsWrite = TypeInsWrite.Metier;
                    EvConstruction += (sender, e) =>
                    {
                        // Hangs the member table under the family being built, so a GetTable
                        // lookup of the member then finds it.
                        new TClassTable(e.Parent, new Ref_Membre());
                        // A new family gets its creation time here.
                        e.Parent["date_create"] = DateTime.Now;
                        // Gives flag a read value of 0 through SetLecture rather than through the
                        // indexer used for changes.
                        e.Parent.SetLecture("flag", 0);
                    };
                }
            }

            class Ref_Membre : TRefTable
            {
                public Ref_Membre() : base("membre")
                {
                    TypeRW = TypeRW.Read;
                    TypeInsWrite = TypeInsWrite.Metier;
                    EvConstruction += (sender, e) =>
                    {
                        // Makes the member's key rows a list of the table named here, reached
                        // later with GetTables.
                        new TClassTables(e.Parent, new TRefTable("cachemembre"));
                        // Gives mail an empty read value through SetLecture, as flag is given 0 on
                        // the family.
                        e.Parent.SetLecture("mail", "");
                    };
                }
            }
        }

        private readonly Database _Db;

        public P043_RepMetierTests(Database db)
        {
            // The fixture is built once for the class and shared by its tests, so rows one test
            // inserts stay in the base for the others.
            _Db = db;
            // Other test classes of the collection point it at their own base.
            Comportement.SchemaPool = db.Daemon.SqlPool;
        }

        /// <summary>
        /// Uses fixed numbers for the inserted rows so the test can look each of them up again
        /// after the save.
        /// </summary>
        [Fact]
        public void LoadsARecordWithItsChildListAndSavesAChangeThroughTheReplication()
        {
            _Db.Scalar("INSERT INTO familleclient (no_familleclient, flag) VALUES (100, 0);" +
                       "INSERT INTO membre (no_membre, no_familleclient, nom) VALUES (200, 100, 'Martin');" +
                       "INSERT INTO cachemembre (no_cachemembre, no_membre, prefix, cle) VALUES (300, 200, 'web', 'a1'), (301, 200, 'web', 'a2')");
            // Taken before the save so the test can show afterwards that the save logged new
            // replication operations.
            long operations = Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM operations"));

            var famille = new MetierFamille();
            using (var ctx = _Db.Context())
            {
                // Loads the family and, through its construction events, its member and both key
                // rows.
                famille.Load(ctx, new ChampWhere("familleclient", "familleclient.no_familleclient = 100"));
                Assert.Equal(200L, famille.NoMembre);
                Assert.Equal("Martin", famille.Nom);
                // Rows in the list are found by their own number with GetNo, whatever their
                // position.
                Assert.Equal(new[] { "a1", "a2" }, new[] { (string)famille.Cles.GetNo(300)["cle"], (string)famille.Cles.GetNo(301)["cle"] });
                // Loading alone must not mark the object as changed.
                Assert.False(famille.IsModification());

                famille.Nom = "Durand";
                famille.AddCle("web", "a3");
                // One save writes both the changed name and the new key row.
                famille.Save(ctx);
            }

            Assert.Equal("Durand", _Db.Scalar("SELECT nom FROM membre WHERE no_membre = 200"));
            long no = Convert.ToInt64(_Db.Scalar("SELECT no_cachemembre FROM cachemembre WHERE no_membre = 200 AND cle = 'a3'"));
            // 0x3FFF keeps the low 14 bits; a new row's number is expected to carry there the NUR
            // of 5 that Context set.
            Assert.Equal(5, no & 0x3FFF);
            // The added row is third, after the two loaded ones, and the save wrote its new number
            // back into the object.
            Assert.Equal(no, famille.Cles[2]["no_cachemembre"]);
            Assert.True(Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM operations")) > operations);
            // After a successful save the object is no longer counted as modified.
            Assert.False(famille.IsModification());
        }

        [Fact]
        public void NewObjectInsertsItsTablesLinkedByTheNumbersTheReplicationGives()
        {
            // A new object: all three tables are inserted on the first save, and none has a number
            // before it.
            var famille = new MetierFamille { Nom = "Petit" };
            // The key is calculated at the insert: it takes a number of its column's counter.
            famille.AddCle("web", null).AddAutoCalcul(new AutoCalCul("cle"));
            using (var ctx = _Db.Context())
                famille.Save(ctx);

            // The family got a number at the insert, and the member row in the base points to that
            // number.
            Assert.NotNull(famille.NoFamille);
            Assert.Equal(famille.NoFamille, Convert.ToInt64(_Db.Scalar($"SELECT no_familleclient FROM membre WHERE no_membre = {famille.NoMembre} AND nom = 'Petit'")));
            // The key was left null and is filled by its automatic calculation at the insert; the
            // value stored must equal the one written back into the object.
            object cle = _Db.Scalar($"SELECT cle FROM cachemembre WHERE no_membre = {famille.NoMembre}");
            Assert.NotNull(famille.Cles[0]["cle"]);
            Assert.Equal(cle, famille.Cles[0]["cle"]);
            // After the save the object is no longer a creation, so a later save would update it.
            Assert.False(famille.IsCreation());
        }

        [Fact]
        public void ListSortsOnAFieldEmptyInSomeRecords()
        {
            // Runs without a base: sorting only reorders the rows held in memory.
            var famille = new MetierFamille { Nom = "Leroy" };
            famille.AddCle("web", "b2");
            famille.AddCle("web", null);
            famille.AddCle("web", "a1");

            // Sorts on the key, with one row's key left null.
            famille.Cles.Sort("cle");

            // The row whose key is null comes first, then the others in text order: for example
            // b2, null, a1 become null, a1, b2.
            Assert.Equal(new[] { null, "a1", "b2" }, new[] { (string)famille.Cles[0]["cle"], (string)famille.Cles[1]["cle"], (string)famille.Cles[2]["cle"] });
        }

        [Fact]
        public void DataFailingItsCheckIsNotSavedAndTheErrorIsNamed()
        {
            // No name is set, so ListCheckData returns code 1 and the save must throw.
            var famille = new MetierFamille();
            famille.AddCle("web", "c1");
            using (var ctx = _Db.Context())
            {
                var error = Assert.ThrowsAny<Exception>(() => famille.Save(ctx));
                Assert.Contains("Le nom n'est pas défini", error.Message);
            }
            // The key row added before the failing save was not written, so the check ran before
            // anything was stored.
            Assert.Equal(0L, Convert.ToInt64(_Db.Scalar("SELECT count(*) FROM cachemembre WHERE cle = 'c1'")));
        }
    }
}
