/*
 * Rescales stored version numbers in tableversion and runs the budget script; its cleanup step
 * drops the budget table if present.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Budget_13_02 : ConversionTable
	{
		protected override string Table
		{
			get { return "budget"; }
		}

		protected override decimal Version
		{
			get { return 13.025m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS budget;");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Example: 13025 becomes 13.025 in the first statement and stays; 130.2 skips the
			// first and becomes 13.02 in the second.
			SQLExecute("UPDATE tableversion SET version = version / 1000 WHERE version > 1000;");
			SQLExecute("UPDATE tableversion SET version = version / 10 WHERE version > 100;");
			ExecuteSQLScript(ConversionTraitment, "V13.V13_02.budget_13_02.sql");
		}
	}
}
