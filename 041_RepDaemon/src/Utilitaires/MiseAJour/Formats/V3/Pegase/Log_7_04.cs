/*
 * Conversion step registered under the log table at version 7.04 that removes the tables detlog
 * and logapplicatif rather than changing log itself.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Log_7_04 : ConversionTable
    {
        /// *********************************************
        protected override string Table
        {
            get { return "log"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.04M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // A single unit of progress covers both drops.
            Progress.Todo = 1;
            // CASCADE also drops objects that depend on the table, such as views or foreign keys
            // that point at it; each table is dropped by its own statement.
            this.SQLExecuteNoError("DROP table detlog cascade;");
            this.SQLExecuteNoError("DROP table logapplicatif cascade;");
        }
     }
}
