/*
 * Runs a single SQL script for the fonctiondesuivie step and counts it as done.
 */
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class FonctionDeSuivie_11_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "fonctiondesuivie"; }
		}

		protected override decimal Version
		{
			get { return 11.03m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V11.V11_03.FonctionDeSuivie_11_03.sql");
			Progress.Done++;
		}
	}
}
