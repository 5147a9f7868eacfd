/*
 * Step at version 5.1602 that drops the secteurcom and selecteurchauto tables and the columns
 * familleclient.no_secteurcom and selecteur.arrondi. It then adds the date columns datedebut and
 * datefin to paramchauto. It runs without a transaction and with an empty CleanUp.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal class SecteurCom_5_16 : ConversionTable
	{
		#region Constructeurs

		public SecteurCom_5_16()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "secteurcom"; }
		}

		protected override decimal Version
		{
			get
			{
				// 51602 with scale 4 is 5.1602.
				return new decimal(51602, 0, 0, false, 4);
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
			// CASCADE also drops objects that depend on secteurcom, such as foreign keys pointing
			// at it, before familleclient.no_secteurcom is removed on the next line.
			SQLExecuteNoError("DROP TABLE secteurcom CASCADE;");
			SQLExecuteNoError("ALTER TABLE familleclient DROP COLUMN no_secteurcom;");
			SQLExecuteNoError("ALTER TABLE selecteur DROP COLUMN arrondi;");
			SQLExecuteNoError("DROP TABLE selecteurchauto;");
			SQLCreateColumn("paramchauto", "datedebut", "date", null, false, true);
			SQLCreateColumn("paramchauto", "datefin", "date", null, false, true);
		}


		#endregion
	}
}
