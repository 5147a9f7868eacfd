/*
 * A delayed step that sets t_updaterecherche to true on every critmod row.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Re_critmoddiff_11_05 : ConversionTable
	{
		protected override string Table
		{
			get { return "diff.re_critmod"; }
		}

		protected override decimal Version
		{


			get { return 14.02m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}
		public override bool DoDelayed()
		{
			return true;
		}
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// No WHERE clause, so the update touches the whole table, including rows already true,
			// and fires any row-level UPDATE triggers on critmod.
			SQLExecute("UPDATE critmod SET t_updaterecherche = true");
		}
	}
}
