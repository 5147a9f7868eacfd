/*
 * Migration step for the article table at version 8.03. It adds the timestamp column t_dateinsert
 * and then runs the embedded script V8.V8_02.Article_8_021.sql, with DoTransaction answering true.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class Article_8_021 : ConversionTable
    {
        protected override string Table =>
            "article";

        protected override decimal Version =>
            8.03m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column is added before the script runs, so the script works on a table that
            // already has t_dateinsert.
            SQLExecute("ALTER TABLE article ADD COLUMN t_dateinsert timestamp without time zone;");
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.Article_8_021.sql");
        }
    }
}
