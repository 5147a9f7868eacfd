/*
 * Step at version 5.16 that rewrites two crontab operation values from their piu_ChangePrices form
 * to the piu_Ventes form. It runs without a transaction and with an empty CleanUp.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Crontab_5_16.
	/// </summary>
	internal class Crontab_5_16 : ConversionTable
	{
		#region Constructeurs

		public Crontab_5_16()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "crontab"; }
		}

		protected override decimal Version
		{
			get
			{
				// 516 with scale 2 is 5.16.
				return new decimal(516, 0, 0, false, 2);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		#endregion

		#region Conversion
		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The WHERE matches only the old value, so rows holding other operations are untouched
			// and a second run changes no rows.
			SQLExecuteNoError("UPDATE crontab SET operation = 'piu_Ventes|piu_Ventes.TacheCronControleVentes' WHERE operation = 'piu_ChangePrices|piu_ChangePrices.TacheCronControleVentes'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'piu_Ventes|piu_Ventes.TacheCronMajVentes' WHERE operation = 'piu_ChangePrices|piu_ChangePrices.TacheCronMajVentes'");
		}


		#endregion
	}
}
