/*
 * Defines the schema step for article at version 8.0205. Inside a transaction, its conversion runs
 * the embedded script V8.V8_02.Article_8.02.sql. Its clean-up removes the articletaille table and
 * the no_articletaille and no_dispotaille columns from critcode, article, lotcomposanttaille and
 * lottaille.
 */
using System;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "article";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0205m;
            }
        }
        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // The table is dropped first, then the eight column drops follow, one per table and
            // column. Each drop goes through SQLExecuteCleanUp with the same progress object.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE articletaille");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE critcode DROP COLUMN no_articletaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE article DROP COLUMN no_articletaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE lotcomposanttaille DROP COLUMN no_articletaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE lottaille DROP COLUMN no_articletaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE critcode DROP COLUMN no_dispotaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE article DROP COLUMN no_dispotaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE lotcomposanttaille DROP COLUMN no_dispotaille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE lottaille DROP COLUMN no_dispotaille;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            // The step reports a single unit of work, which is the script run below.
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.Article_8.02.sql");
        }
    }
}
