using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class MvtDet_11_06 : ConversionTable
	{
		protected override string Table
		{
			get { return "mvtdet"; }
		}

		protected override decimal Version
		{
			get { return 11.06000m; }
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

			// Called with two arguments, while mvtdet_11_03 and pays_10_00 pass true as a third
			// and re_critmod_11_05 passes false.
			ExecuteSQLScript(ConversionTraitment, "V11.V11_06.mvtdet_11_06.sql");
		}
	}
}
