/*
 * Adds two text columns, gln and siret, to the fournisseur table. Each is varchar(50) with an
 * empty-string default, and together they count as one unit of progress; there is nothing to clean
 * up.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class fournisseur_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "fournisseur"; }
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

			// varchar(50) limits each value to 50 characters.
			SQLCreateColumn("fournisseur", "gln", "varchar(50)", "", true, true);
			SQLCreateColumn("fournisseur", "siret", "varchar(50)", "", true, true);
		}

	}
}
