/*
 * Adds six bigint columns, no_rev_user or no_rev_profil, across ligvte, facture, detvte, vendeur
 * and profil. It creates rev_user from a SQL script and reloads the pool's schema. When IsTLR is
 * true, it queues one InsRevUser per vendeur row and then one per profil row, as two separate
 * sends, vendeur first. CleanUp drops the table and those six columns with CASCADE.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_user_5_16 : ConversionTable
    {
        protected override string Table { get { return "rev_user"; } }
        protected override decimal Version { get { return 5.1607m; } }
        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE rev_user CASCADE;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN no_rev_user CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN no_rev_profil CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN no_rev_profil CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN no_rev_user CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE vendeur DROP COLUMN no_rev_user CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE profil DROP COLUMN no_rev_user CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN no_rev_user bigint;");
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN no_rev_profil bigint;");
            SQLExecuteNoError("ALTER TABLE facture ADD COLUMN no_rev_profil bigint;");
            SQLExecuteNoError("ALTER TABLE detvte ADD COLUMN no_rev_user bigint;");
            SQLExecuteNoError("ALTER TABLE vendeur ADD COLUMN no_rev_user bigint;");
            SQLExecuteNoError("ALTER TABLE profil ADD COLUMN no_rev_user bigint;");
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.rev_user_5_16.sql");
            // The reload runs only after the script, and before any instruction below is built.
            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

            ContexteMetier Contexte = GetContexteMetier(ConversionTraitment);
            if (Contexte.IsTLR)
            {

                Instructions ins = new Instructions();
                // Each vendeur row yields an InsRevUser carrying only a no_vendeur field. The
                // profil pass below carries only no_profil, so this one instruction type is fed
                // two different keys.
                Contexte.SQLReader("SELECT no_vendeur FROM vendeur"
                    , (SQLReaderResult data) => ins.Add(new InsRevUser(
                        new Field("no_vendeur", data.DataReader.GetInt64(0))
                        ))
                    );

                Contexte.SendToReplicateur(ins, RepPriorities.IncomingMovements, JobTypes.JobREPBase, null, false);
                // The same Instructions object is reused. Clear empties it, so the profil send
                // holds only profil entries instead of repeating every vendeur entry.
                ins.Clear();

                Contexte.SQLReader("SELECT no_profil FROM profil"
                    , (SQLReaderResult data) => ins.Add(new InsRevUser(
                        new Field("no_profil", data.DataReader.GetInt64(0))
                        ))
                    );

                // Sent even when profil has no rows, in which case the batch is empty.
                Contexte.SendToReplicateur(ins, RepPriorities.IncomingMovements, JobTypes.JobREPBase, null, false);
            }
        }
    }
}
