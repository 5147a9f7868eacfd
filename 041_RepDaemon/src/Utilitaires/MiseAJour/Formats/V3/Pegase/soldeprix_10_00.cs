/*
 * Runs the soldeprix script; its cleanup step drops the isoldeprix trigger on soldeprix.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class soldeprix_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "soldeprix"; }
		}

		protected override decimal Version
		{
			get { return 10.003m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// Without IF EXISTS, this DROP raises an error in PostgreSQL when the trigger or the
			// table is absent.
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER isoldeprix ON soldeprix;");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V10.V10_00.soldeprix_10_00.sql");
		}
	}
}
