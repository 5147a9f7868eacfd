/*
 * Adds no_rev_reglement to modreg and reglement, creates rev_reglement from a SQL script and
 * reloads the pool's schema. It then relabels the rpp and cpp reglement rows with new flags. When
 * IsTLR is true, it queues one InsRevReglement per reglement row in a single batch. CleanUp drops
 * the table and both columns with CASCADE.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_reglement_5_16 : ConversionTable
    {
        protected override string Table { get { return "rev_reglement"; } }
        protected override decimal Version { get { return 5.16092m; } }
        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE rev_reglement CASCADE;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modreg DROP COLUMN no_rev_reglement CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE reglement DROP COLUMN no_rev_reglement CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE modreg ADD COLUMN no_rev_reglement bigint;");
            SQLExecuteNoError("ALTER TABLE reglement ADD COLUMN no_rev_reglement bigint;");
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.rev_reglement_5_16.sql");
            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

            // modif libellé des cartes
            SQLExecute("UPDATE reglement set libelle = 'recharge d''une carte pré-payée', flag = 16 * 524288 + 2 + 1024 WHERE type_reg = 'rpp'");
            // The rpp update above sets flag to 16 * 524288 + 2 + 1024 = 8389634, and this one
            // sets 17 * 524288 + 1 + 1024 = 8913921. The doubled quote in d''une above is SQL's
            // escape for a single apostrophe.
            SQLExecute("UPDATE reglement set libelle = 'carte pré-payée', libellecourt = 'carte pré-payée',  flag = 17 * 524288 + 1 + 1024 WHERE type_reg = 'cpp'");

            ContexteMetier Contexte = GetContexteMetier(ConversionTraitment);
            if (Contexte.IsTLR)
            {
                Instructions ins = new Instructions();
                // Reads every reglement row, including the two just relabelled, and builds one
                // InsRevReglement keyed by no_reglement for each. An empty table still sends an
                // empty batch.
                Contexte.SQLReader("SELECT no_reglement FROM reglement"
                    , (SQLReaderResult data) => ins.Add(new InsRevReglement(
                        new Field("no_reglement", data.DataReader.GetInt64(0))
                        ))
                    );

                Contexte.SendToReplicateur(ins, RepPriorities.IncomingMovements, JobTypes.JobREPBase, null, false);
            }
        }
    }
}
