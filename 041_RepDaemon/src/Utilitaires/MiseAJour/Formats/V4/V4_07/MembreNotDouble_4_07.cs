/*
 * Runs the SQL script V4.V4_07.MembreNotDouble_4_07.sql at version 4.07, with DoTransaction
 * answering true, and drops the membrenotdouble table during clean-up.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
    public class MembreNotDouble_4_07 : ConversionTable
    {
        protected override string Table { get { return "membrenotdouble"; } }
        protected override decimal Version { get { return 4.0700M; } }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // The table is dropped through SQLExecuteNoError before the base clean-up runs.
            SQLExecuteNoError(@"DROP TABLE membrenotdouble;");
            base.CleanUp(CleanUpTraitment);
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V4.V4_07.MembreNotDouble_4_07.sql");
            Progress.Done++;
        }
    }
}
