/*
 * Adds two text-prefix indexes and a typeventeinternet column, then runs the task script. The
 * cleanup step drops task together with its dependent objects.
 */
using RepGestionBase.Replication;
using RepGestionBase;
using RepMetier;
using System;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class Task_11_5 : ConversionTable
    {
        protected override string Table => "task";

        protected override decimal Version => (decimal)11.050800;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also drops objects that depend on task, such as foreign keys that reference
            // it. IF EXISTS avoids an error when the table is absent.
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS task CASCADE;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // varchar_pattern_ops lets the btree serve left-anchored LIKE searches such as tag
            // LIKE 'ab%' whatever the collation. IF NOT EXISTS makes reruns harmless when the
            // index name is taken.
            this.SQLExecuteNoError("CREATE INDEX IF NOT EXISTS k_entvte_tag ON ligvte USING btree (tag varchar_pattern_ops ASC NULLS LAST);");
            this.SQLExecuteNoError("CREATE INDEX IF NOT EXISTS k_libelle ON libelleproduit USING btree (libelle varchar_pattern_ops ASC NULLS LAST);");

            SQLCreateColumn("ligvte", "typeventeinternet", "integer", null, false, true);

            // The script runs last, after the indexes and the ligvte column exist. Its path uses
            // the V11 and V11_05 folder segments.
            ExecuteSQLScript(ConversionTraitment, "V11.V11_05.task_11_05.sql");
        }
    }
}
