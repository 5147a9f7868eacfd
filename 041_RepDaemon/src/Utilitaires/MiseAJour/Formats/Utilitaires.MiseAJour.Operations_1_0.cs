/*
 * Renames grille_taille's quarantaire column to quarantaine for version 1.00001, as one progress
 * step. The old column name must still be present.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Grille_Taille_1_0 : ConversionTable
	{
		protected override string Table { get { return "grille_taille"; } }
		protected override decimal Version { get { return (decimal)1.00001; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLExecuteNoError("ALTER TABLE grille_taille RENAME quarantaire  TO quarantaine;");
			Progress.Done++;
		}
	}
}
