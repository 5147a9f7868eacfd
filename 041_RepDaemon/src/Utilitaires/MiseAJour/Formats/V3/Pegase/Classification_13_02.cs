/*
 * Adds a json column named params to the classification table when that table exists.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Classification_13_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "classification"; }
        }

        protected override decimal Version
        {
            get { return 13.02m; }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
			// ADD COLUMN carries no IF NOT EXISTS, so a second run raises an error in PostgreSQL;
			// IF EXISTS only guards a missing table, and the call goes through SQLExecuteNoError.
			SQLExecuteNoError("ALTER TABLE IF EXISTS classification ADD COLUMN params json;");
        }
    }
}
