/*
 * Tests replication operations on two bases, each prepared by the BootedBase fixture with an essai
 * table and one vendeur row. An operation is a list of instructions run through
 * TraitementOperation on an open connection for a replicator number. That number is 5 for the
 * sending base and 7 for the receiving one. The tests check one-transaction application and its
 * record in the operations table, full rollback on failure, replay of the XML form on the second
 * base with the same keys, rejection of a repeated replay, revisions written only when a row
 * changed, and writes made while rows are still being read.
 */
using System;
using Npgsql;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    public class P061_ReplicationTests : IClassFixture<P061_ReplicationTests.Databases>
    {
        /// <summary>
        /// Two bases booted by the program (two replicators), each with a small table of the tests'
        /// own and a seller.
        /// </summary>
        public class Databases : IDisposable
        {
            /// <summary>
            /// Two separate instances, each disposed in Dispose below.
            /// </summary>
            private readonly P041_MiseAJourTests.BootedBase _First = new P041_MiseAJourTests.BootedBase();
            private readonly P041_MiseAJourTests.BootedBase _Second = new P041_MiseAJourTests.BootedBase();
            public string First => _First.DbName;
            public string Second => _Second.DbName;

            public Databases()
            {
                // Both bases get the same schema and the same vendeur row, so an operation
                // replayed on the second base finds the table and row it refers to. Because code
                // is UNIQUE and the bases are shared by every test, each test uses its own codes
                // (A1, B1, C1, R1, R2).
                foreach (var booted in new[] { _First, _Second })
                    booted.Scalar("CREATE TABLE essai (no_essai BIGINT NOT NULL PRIMARY KEY, code VARCHAR(20) NOT NULL UNIQUE, libelle VARCHAR(50), qte INTEGER NOT NULL DEFAULT 0);"
                        + "INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES (32773, 1, 'Dupont')");
            }

            /// <summary>
            /// The caller owns the returned open connection and disposes it.
            /// </summary>
            public NpgsqlConnection Open(string database)
            {
                var conn = StringSQL.CreateConnection(P041_MiseAJourTests.BootedBase.Url(database));
                conn.Open();
                return conn;
            }

            public static void Execute(NpgsqlConnection conn, string sql)
            {
                using (var command = new NpgsqlCommand(sql, conn))
                    command.ExecuteNonQuery();
            }

            public static object Scalar(NpgsqlConnection conn, string sql)
            {
                using (var command = new NpgsqlCommand(sql, conn))
                    return command.ExecuteScalar();
            }

            public void Dispose()
            {
                _First.Dispose();
                _Second.Dispose();
            }
        }

        private readonly Databases _Db;

        public P061_ReplicationTests(Databases db)
        {
            _Db = db;
        }

        /// <summary>
        /// Only NUR is set. It is the number the replicator writes into the keys it generates.
        /// </summary>
        private static RepEnvironment Replicator(long nur)
        {
            return new RepEnvironment(null) { NUR = nur };
        }

        [Fact]
        public void OperationAppliesItsInstructionsInOneTransactionAndRecordsItself()
        {
            using (var conn = _Db.Open(_Db.First))
            {
                var op = new Operation();
                // No no_essai is given. The key is generated, and the assertion below shows it
                // carries the replicator number.
                op.Instructions.Add(new InsInsertMagic("essai", new Field("code", "A1"), new Field("libelle", "Chemise")));
                // The template "code = '{0}'" is filled from the code field, so this sets qte to 3
                // on the row just inserted as A1.
                op.Instructions.Add(new InstructionUpdateWithCondition("essai", new Field[] { new Field("qte", 3) }, "code = '{0}'", new Field[] { new Field("code", "A1") }, false));

                NoReturns result = op.TraitementOperation(new ProgressTraitment(), Replicator(5), conn);

                // Two modifications: one for the insert and one for the update, each touching one
                // row.
                Assert.Equal(2, result.NbModifs);
                long no = Convert.ToInt64(Databases.Scalar(conn, "SELECT no_essai FROM essai WHERE code = 'A1' AND qte = 3"));
                // The mask keeps the low 14 bits, which must equal the NUR 5. For example, 16389 &
                // 0x3FFF = 5.
                Assert.Equal(5, no & 0x3FFF);
                // Job.Id is filled in once the operation is recorded. It must match the op_id of a
                // flag-0 operations row whose instruction text mentions A1.
                Assert.Equal(op.Job.Id, Convert.ToUInt64(Databases.Scalar(conn, "SELECT op_id FROM operations WHERE flag = 0 AND instruction LIKE '%A1%'")));
            }
        }

        [Fact]
        public void FailingInstructionRollsTheWholeOperationBack()
        {
            using (var conn = _Db.Open(_Db.First))
            {
                // The count is taken first because earlier tests on the shared base have already
                // added operations.
                long operations = Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM operations"));
                var op = new Operation();
                op.Instructions.Add(new InsInsertMagic("essai", new Field("code", "B1")));
                // 'many' is not an integer for qte, so this second instruction fails after the
                // insert has already run.
                op.Instructions.Add(new InstSQL("UPDATE essai SET qte = 'many' WHERE code = 'B1'"));

                Assert.ThrowsAny<Exception>(() => op.TraitementOperation(new ProgressTraitment(), Replicator(5), conn));

                Assert.Equal(0L, Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM essai WHERE code = 'B1'")));
                Assert.Equal(operations, Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM operations")));
                // The id stays 0 because the failed operation is never recorded.
                Assert.Equal(0UL, op.Job.Id);
            }
        }

        [Fact]
        public void OperationSentToAnotherReplicatorReplaysThereTheSameWay()
        {
            string sent;
            long no;
            ulong id;
            using (var conn = _Db.Open(_Db.First))
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), Replicator(5), conn))
            {
                // One MagicField shared by both instructions. The insert generates the key under
                // MagicID, and the update finds the same row through MagicNumber.CreateMagic
                // without ever knowing the key.
                var essai = new MagicField("no_essai");
                ctx.SendToReplicateur(new Instructions
                {
                    new InsInsertMagic("essai", essai, new Field("code", "C1")),
                    new InsUpdateMagic("essai", new Field("libelle", "Pull"), MagicNumber.CreateMagic(essai.MagicID)),
                });
                no = Convert.ToInt64(Databases.Scalar(conn, "SELECT no_essai FROM essai WHERE code = 'C1' AND libelle = 'Pull'"));
                // xUnit runs the tests of one class one at a time, so the newest op_id is the
                // operation just sent.
                id = Convert.ToUInt64(Databases.Scalar(conn, "SELECT max(op_id) FROM operations"));
                // Reloading from the base and serializing to XML sends exactly what was recorded,
                // not the in-memory objects.
                sent = RepJob.LoadFromBase(ctx.ProgressTraitment, conn, id).ToXml();
            }

            using (var conn = _Db.Open(_Db.Second))
            {
                var received = new Operation(RepJob.LoadFromXMLWithError(sent));
                // The replay runs as replicator 7, yet the key must equal the first base's. The
                // key therefore travels inside the operation rather than being generated again.
                received.TraitementOperation(new ProgressTraitment(), Replicator(7), conn, RepJob.OperationWay.Received);

                Assert.Equal(no, Convert.ToInt64(Databases.Scalar(conn, "SELECT no_essai FROM essai WHERE code = 'C1' AND libelle = 'Pull'")));
                // The receiving base records the operation under the sender's op_id, with the
                // Received flag.
                Assert.Equal((int)OperationFlag.OPFlag_Received, Convert.ToInt32(Databases.Scalar(conn, "SELECT flag FROM operations WHERE op_id = " + id)));

                var again = new Operation(RepJob.LoadFromXMLWithError(sent));
                again.TraitementOperation(new ProgressTraitment(), Replicator(7), conn, RepJob.OperationWay.Received);
                // Replaying the same XML again is recognized as already processed.
                Assert.True(again.DejaTraitee);
            }
        }

        [Fact]
        public void RevisionIsWrittenOnlyWhenTheRowChangedAndReplaysUnderItsNumber()
        {
            string sent;
            long first;
            using (var conn = _Db.Open(_Db.First))
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), Replicator(5), conn))
            {
                ctx.SendToReplicateur(new InsRevUser(new Field("no_vendeur", 32773)));
                // This is the revision number given to the first revision, used later to check the
                // replay.
                first = Convert.ToInt64(Databases.Scalar(conn, "SELECT no_rev_user FROM vendeur WHERE no_vendeur = 32773"));
                // Only the first revision's operation is captured for replay on the second base.
                sent = RepJob.LoadFromBase(ctx.ProgressTraitment, conn, Convert.ToUInt64(Databases.Scalar(conn, "SELECT max(op_id) FROM operations"))).ToXml();

                ctx.SendToReplicateur(new InsRevUser(new Field("no_vendeur", 32773)));
                // The row did not change since the first revision, so no second rev_user row is
                // written.
                Assert.Equal(1L, Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM rev_user WHERE no_vendeur = 32773")));

                // The rename comes before the revision in the same operation, so the revision sees
                // a changed row. It writes a second entry and a new number.
                ctx.SendToReplicateur(new Instructions { new InsUpdateMagic("vendeur", new Field("nom", "Durand"), 32773), new InsRevUser(new Field("no_vendeur", 32773)) });
                Assert.Equal(2L, Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM rev_user WHERE no_vendeur = 32773")));
                Assert.NotEqual(first, Convert.ToInt64(Databases.Scalar(conn, "SELECT no_rev_user FROM vendeur WHERE no_vendeur = 32773")));
            }

            using (var conn = _Db.Open(_Db.Second))
            {
                new Operation(RepJob.LoadFromXMLWithError(sent)).TraitementOperation(new ProgressTraitment(), Replicator(7), conn, RepJob.OperationWay.Received);
                // On the second base the revision keeps the number it had on the first base
                // instead of taking a new one.
                Assert.Equal(first, Convert.ToInt64(Databases.Scalar(conn, "SELECT no_rev_user FROM vendeur WHERE no_vendeur = 32773")));
                Assert.Equal(32773L, Convert.ToInt64(Databases.Scalar(conn, "SELECT no_vendeur FROM rev_user WHERE no_rev_user = " + first)));
            }
        }

        [Fact]
        public void RowsReadByTheContextCanBeWrittenWhileTheyAreWalked()
        {
            using (var conn = _Db.Open(_Db.First))
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), Replicator(5), conn))
            {
                ctx.SQLExecute("INSERT INTO essai (no_essai, code) VALUES (81925, 'R1'), (98309, 'R2')");
                // The update runs inside the callback for each row while the read is still in
                // progress. The test passes only if the context accepts a command at that point.
                ctx.SQLReader("SELECT no_essai FROM essai WHERE code IN ('R1', 'R2')", row => ctx.SqlExecute("UPDATE essai SET qte = 9 WHERE no_essai = {0}", row.DataReader.GetInt64(0)));
                Assert.Equal(2L, Convert.ToInt64(Databases.Scalar(conn, "SELECT count(*) FROM essai WHERE qte = 9")));
            }
        }
    }
}
