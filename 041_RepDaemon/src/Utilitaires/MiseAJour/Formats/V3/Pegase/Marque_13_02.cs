/*
 * Adds coef_pa and params columns to marque, mirroring the fournisseur step with the same version
 * number.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Marque_13_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "marque"; }
        }

        protected override decimal Version
        {
            get { return 13.02060m; }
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
			SQLExecuteNoError("ALTER TABLE IF EXISTS marque ADD COLUMN coef_pa numeric(10,6) NOT NULL DEFAULT 1;");
			// Runs whether or not the ALTER above succeeded, so any coef_pa already present is
			// overwritten with 1 on each row; numeric(10,6) holds at most 9999.999999.
			SQLExecuteNoError("UPDATE marque set coef_pa = 1;");
			SQLExecuteNoError("ALTER TABLE IF EXISTS marque ADD COLUMN params json;");
        }
    }
}
