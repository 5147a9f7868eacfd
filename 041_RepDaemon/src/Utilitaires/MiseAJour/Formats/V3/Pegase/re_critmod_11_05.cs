/*
 * Runs the re_critmod script, passing false as the extra argument, and reports one unit of work to
 * do.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class re_critmod_11_05 : ConversionTable
	{
		protected override string Table
		{
			get { return "re_critmod"; }
		}

		protected override decimal Version
		{


			get { return 14.02m; }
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

			// Only call here with an explicit false; mvtdet_11_03 and pays_10_00 pass true.
			ExecuteSQLScript(ConversionTraitment, "V11.V11_05.re_critmod_11_05.sql",false);
		}
	}
}
