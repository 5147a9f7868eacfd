/*
 * Marks a step as delayed and, when run, rewrites every membre row with its own nom.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Re_clientdiff_12_02 : ConversionTable
	{
		protected override string Table
		{
			get { return "diff.re_client"; }
		}

		protected override decimal Version
		{


			get { return 12.02050m; }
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

			// Assigning nom to itself changes no data, yet PostgreSQL still fires row-level UPDATE
			// triggers on membre for each row.
			SQLExecute("UPDATE membre set nom = nom");
		}
	}
}
