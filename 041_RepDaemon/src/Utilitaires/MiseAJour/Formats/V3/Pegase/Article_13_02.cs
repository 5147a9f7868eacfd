/*
 * Adds twenty optional text columns to the modele table, then runs the version's article script.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Article_13_02 : ConversionTable
	{
		protected override string Table
		{
			get { return "article"; }
		}

		protected override decimal Version
		{
			get { return 13.0201m; }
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
			// Bounds are inclusive, so the loop creates propriete41 through propriete60, each as
			// character varying(50), before the script runs.
			for(int i = 41; i<=60; i++)
			{
				SQLCreateColumn("modele", "propriete" + i.ToString(), "character varying(50)", null, false, true);
			}
			ExecuteSQLScript(ConversionTraitment, "V13.V13_02.Article_13_02.sql");
		}
	}
}
