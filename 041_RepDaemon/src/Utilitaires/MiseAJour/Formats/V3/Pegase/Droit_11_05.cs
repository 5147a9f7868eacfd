/*
 * Makes one conversion step on droit that calls the base helper ChangeRightsForEveryone with true
 * and the RIGHT_ACCESSRESHARE constant.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Droit_11_05 : ConversionTable
	{
		protected override string Table
		{
			get { return "droit"; }
		}

		protected override decimal Version
		{


			get { return 11.05m; }
		}
		/// <summary>
		/// Returns false, where Re_clientdiff_12_02 and Re_critmoddiff_11_05 return true.
		/// </summary>
		public override bool DoDelayed()
		{
			return false;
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

			ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.RIGHT_ACCESSRESHARE);
		}
	}
}
