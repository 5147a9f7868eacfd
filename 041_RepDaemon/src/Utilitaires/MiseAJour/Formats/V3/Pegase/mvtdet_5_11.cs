/*
 * Transactional step at version 5.101000 that runs the embedded script
 * V4.V4_05.Ressources_4_05.sql. Its CleanUp drops the ressource and ressource_data tables and the
 * iressource_data trigger.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de mvtdet_5_11.
	/// </summary>
	internal class mvtdet_5_11 : ConversionTable
	{
		#region Constructeurs

		public mvtdet_5_11()
			: base()
		{
		}
		#endregion




		#region Metadata

		protected override string Table
		{
			get { return "piece_jointe"; }
		}

		protected override decimal Version
		{
			get
			{
				// 5101000 with scale 6 is 5.101000, equal in value to the 5.10100 of Photo_5_11.
				return new decimal(5101000, 0, 0, false, 6);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		#endregion

		#region Conversion


		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE ressource;");
			// The trigger sits on ressource_data, so it is dropped while that table still exists,
			// before the next line drops the table.
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iressource_data ON ressource_data;");
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE ressource_data;");
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V4.V4_05.Ressources_4_05.sql");
		}


		#endregion


	}
}
