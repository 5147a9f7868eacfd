/*
 * Transactional step at version 5.10000 that adds the text columns detailfc and detailre to
 * gestioncaisse; CleanUp is empty.
 */
using System;
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal class GestionCaisse_5_10 : ConversionTable
	{
		#region Constructeurs

		public GestionCaisse_5_10()
			: base()
		{
		}
		#endregion





		#region Métadatas

		protected override string Table
		{
			get { return "gestioncaisse"; }
		}

		protected override decimal Version
		{
			get
			{
				// 510000 with scale 5 is 5.10000, equal in value to 5.1.
				return new decimal(510000, 0, 0, false, 5);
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
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Both calls pass null as the fourth argument and false in the last two, whereas most
			// SQLCreateColumn calls in these steps pass true last.
			SQLCreateColumn("gestioncaisse", "detailfc", "text", null, false, false);
			SQLCreateColumn("gestioncaisse", "detailre", "text", null, false, false);
		}


		#endregion
	}
}
