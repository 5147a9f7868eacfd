/*
 * Step at version 5.1501 that adds the columns dispopack, date_dispopack, date_mep and vractaille
 * to dispotaille; it runs without a transaction and with an empty CleanUp.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using RepGestionBase;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de dispotaille_5_15.
	/// </summary>
	internal class dispotaille_5_15 : ConversionTable
	{
		#region Constructeurs

		public dispotaille_5_15()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "dispotaille"; }
		}

		protected override decimal Version
		{
			get
			{
				// 51501 with scale 4 is 5.1501.
				return new decimal(51501, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		#endregion

		#region Conversion

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Only dispopack passes true as the fifth argument, with the text -1 as the fourth;
			// vractaille passes the text true there, and the two date columns pass null.
			SQLCreateColumn("dispotaille", "dispopack", "integer", @"-1", true, true);
			SQLCreateColumn("dispotaille", "date_dispopack", "date", null, false, true);
			SQLCreateColumn("dispotaille", "date_mep", "date", null, false, true);
			SQLCreateColumn("dispotaille", "vractaille", "boolean", "true", false, true);
		}


		#endregion
	}
}
