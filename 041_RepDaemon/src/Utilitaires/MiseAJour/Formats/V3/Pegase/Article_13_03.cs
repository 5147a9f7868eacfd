/*
 * Adds twenty text columns to the critmod table, then runs the matching article script.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Article_13_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "article"; }
		}

		protected override decimal Version
		{
			get { return 13.03000m; }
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
			// Inclusive bounds give propriete21 through propriete40, each character varying(50),
			// all created before the script that follows.
			for(int i = 21; i<=40; i++)
			{
				SQLCreateColumn("critmod", "propriete" + i.ToString(), "character varying(50)", null, false, true);
			}
			ExecuteSQLScript(ConversionTraitment, "V13.V13_03.Article_13_03.sql");
		}
	}
}
