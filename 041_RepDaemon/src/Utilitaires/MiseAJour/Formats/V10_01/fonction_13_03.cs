/*
 * Runs the script V13.V13_03.fonction_13_03.sql, then rebuilds btree indexes on tag for entcde,
 * entmvt and mvtmagasin. Cleanup drops four retournetat overloads, each identified by its argument
 * types.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class fonction_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "fonction";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0308m;
            }

        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // DROP FUNCTION picks an overload by its exact argument list, so each signature needs
            // its own statement. IF EXISTS skips any signature that is absent.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS retournetat(json, character varying)");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS retournetat(json, character varying, boolean)");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS retournetat(bigint, json, character varying, boolean)");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS retournetat(bigint, jsonb, character varying, boolean)");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The script runs before the index work, and the index statements do not depend on it.
            ExecuteSQLScript(ConversionTraitment, "V13.V13_03.fonction_13_03.sql");

            // Each tag index is dropped first, so CREATE then builds it fresh with this definition
            // even if an index of the same name existed with a different one. IF NOT EXISTS on the
            // CREATE never applies after the drop.
            SQLExecute(@"DROP INDEX IF EXISTS k_tag_cde;");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS k_tag_cde
                            ON public.entcde USING btree
                            (tag ASC NULLS LAST);");

            SQLExecute(@"DROP INDEX IF EXISTS k_tag_mvt;");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS k_tag_mvt
                            ON public.entmvt USING btree
                            (tag ASC NULLS LAST);");

            SQLExecute(@"DROP INDEX IF EXISTS k_tag_mm;");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS k_tag_mm
                            ON public.mvtmagasin USING btree
                            (tag  ASC NULLS LAST);");
        }
    }
}
