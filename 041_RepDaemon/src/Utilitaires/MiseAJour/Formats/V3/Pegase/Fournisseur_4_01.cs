/*
 * Adds a numeric(14,4) franco column to fournisseur with default 0 at version 4.0000, which
 * compares equal to 4, and counts one unit of progress.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;

using norteRo.Metier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Fournisseur_4_01 : ConversionTable
	{
		protected override string Table
		{
			get { return "fournisseur"; }
		}

		protected override decimal Version
		{
			get { return 4.0000M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("fournisseur", "franco", "numeric(14,4)", "0", true, true);

			Progress.Done++;
		}
	}
}
