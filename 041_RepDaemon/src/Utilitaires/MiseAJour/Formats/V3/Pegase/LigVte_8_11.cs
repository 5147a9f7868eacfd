/*
 * Migration step for ligvte at version 8.01101, run with DoTransaction true. It adds t_dateinsert
 * as a timestamp without time zone, then runs V8.V8_01.Ligvte_8_011.sql.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class LigVte_8_11 : ConversionTable
    {
        protected override string Table =>
            "ligvte";

        protected override decimal Version =>
            8.01101m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Removes the column that Conversion adds.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN t_dateinsert");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecute("ALTER TABLE ligvte ADD COLUMN t_dateinsert timestamp without time zone;");
            ExecuteSQLScript(ConversionTraitment, "V8.V8_01.Ligvte_8_011.sql");
        }
    }
}
