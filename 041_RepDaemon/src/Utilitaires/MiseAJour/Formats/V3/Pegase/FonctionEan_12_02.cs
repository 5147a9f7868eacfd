/*
 * Runs the fonctionean script and records its single unit of progress.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class FonctionEan_12_02 : ConversionTable
	{
		protected override string Table
		{
			get { return "fonctionean"; }
		}

		protected override decimal Version
		{
			get { return 12.02040m; }
		}

		/// <summary>
		/// Returns true, the only DoTransaction override among these steps that does so; the rest
		/// return false.
		/// </summary>
		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V12.V12_02.FonctionEan_12_02.sql");
			Progress.Done++;
		}
	}
}
