/*
 * Normalises stored version numbers in tableversion, then runs the same TLR or non-TLR article
 * script that Article_13_01 runs.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Version_12_01 : ConversionTable
	{
		protected override string Table
		{
			get { return "version"; }
		}

		protected override decimal Version
		{
			get { return 12.014m; }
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
			// Example: 13025 is at least 10000 and becomes 13.025; 1302 is divided by 10 to 130.2,
			// which the next statement turns into 13.02.
			SQLExecute("UPDATE tableversion SET version = version / CASE WHEN version >= 10000 THEN 1000 ELSE 10 END WHERE version > 1000;");
			SQLExecute("UPDATE tableversion SET version = version / 10 WHERE version > 100;");

			if (GetContexteMetier(ConversionTraitment).IsTLR)
			{				
				ExecuteSQLScript(ConversionTraitment, "V13.V13_01.Articlereptlr_13_01.sql");
			}
			else
			{
				ExecuteSQLScript(ConversionTraitment, "V13.V13_01.Articlerep_13_01.sql");
			}
		}
	}
}
