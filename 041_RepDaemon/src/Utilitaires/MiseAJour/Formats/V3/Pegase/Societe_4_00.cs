/*
 * Adds four text columns to societe at version 4.002: tva_intra of 100 characters, code_naf and
 * code_ape of 10 each, and fact_lib of 200. Each has an empty-string default and the same flags.
 * CleanUp is an empty override.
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
	internal class Societe_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "societe"; }
		}

		protected override decimal Version
		{
			get { return 4.002M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("societe", "tva_intra", "varchar(100)", "", true, true);
			this.SQLCreateColumn("societe", "code_naf", "varchar(10)", "", true, true);
			this.SQLCreateColumn("societe", "code_ape", "varchar(10)", "", true, true);
			// fact_lib repeats the column Magasin_4_00 adds to magasin, with the same type and
			// flags.
			this.SQLCreateColumn("societe", "fact_lib", "character varying(200)", "", true, true);

			Progress.Done++;
		}
	}
}
