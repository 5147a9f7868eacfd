using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Achats_5_14.
	/// </summary>
	internal class Achats_5_14 : ConversionTable
	{
		#region Constructeurs

		public Achats_5_14()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "suppachat"; }
		}

		protected override decimal Version
		{
			get
			{
				// 51400 with scale 4 is 5.1400, which compares equal to 5.14 as a decimal.
				return new decimal(51400, 0, 0, false, 4);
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
		}


		#endregion
	}
}
