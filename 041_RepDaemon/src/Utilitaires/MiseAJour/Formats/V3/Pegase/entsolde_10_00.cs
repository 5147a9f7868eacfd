using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Widens soldeentete.libelle to 256 characters; runs outside a transaction and ignores errors,
	/// so rerunning it is harmless.
	/// </summary>
	class entsolde_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "entsolde"; }
		}

		protected override decimal Version
		{
			get { return 10.0000M; }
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

			SQLExecuteNoError("ALTER TABLE soldeentete ALTER COLUMN libelle TYPE character varying(256);");
		}

	}
}
