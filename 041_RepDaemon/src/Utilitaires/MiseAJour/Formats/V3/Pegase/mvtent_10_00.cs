using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Adds mvtent.fraiscoef numeric(10,6) defaulting to 0, outside a transaction; cleanup does
	/// nothing, so a rerun relies on SQLCreateColumn handling an existing column.
	/// </summary>
	class mvtent_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "mvtent"; }
		}

		protected override decimal Version
		{
			get { return 10.00M; }
		}

		protected override bool DoTransaction()
		{
			// On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
			return false;
		}

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			return;
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLCreateColumn("mvtent", "fraiscoef", "numeric(10,6)", "0", false, false);
		}

	}
}
