/*
 * Adds two columns to fournisseur at version 4.001: a varchar(200) paiment_lib and a text
 * bon_cde_def, both with an empty-string default and identical flags. CleanUp is overridden as a
 * no-op. Progress is one unit.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using Filters;

using norroZo;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Fournisseur_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "fournisseur"; }
		}

		protected override decimal Version
		{
			get { return 4.001M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// Both columns share the same flag arguments, which differ from the ones used for
			// facture.
			this.SQLCreateColumn("fournisseur", "paiment_lib", "varchar(200)", "", true, false);
			this.SQLCreateColumn("fournisseur", "bon_cde_def", "text", "", true, false);

			Progress.Done++;
		}
	}
}
