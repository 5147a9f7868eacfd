/*
 * Adds coef_pa and params columns to fournisseur and a use column to classification, then runs the
 * classification script.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Fournisseur_13_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "fournisseur"; }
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
			// numeric(10,6) keeps six decimals and four integer digits, so values run up to
			// 9999.999999; the UPDATE that follows runs even when the column already existed,
			// leaving every row at 1.
			SQLExecuteNoError("ALTER TABLE IF EXISTS fournisseur ADD COLUMN coef_pa numeric(10,6) NOT NULL DEFAULT 1;");
			SQLExecuteNoError("UPDATE fournisseur set coef_pa = 1;");
			SQLExecuteNoError("ALTER TABLE IF EXISTS fournisseur ADD COLUMN params json;");
			SQLExecuteNoError("ALTER TABLE IF EXISTS classification ADD COLUMN use int DEFAULT 1;");
			// The same reset applies here: every classification row gets use = 1.
			SQLExecuteNoError("UPDATE classification set use = 1;");
			ExecuteSQLScript(ConversionTraitment, "V13.V13_02.classification_13_02.sql");
        }
    }
}
