/*
 * Adds a fact_lib varchar(200) column to magasin, then runs the Magasin_3_50 script at version
 * 4.002. CleanUp drops three triggers.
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
	internal class Magasin_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "magasin"; }
		}

		protected override decimal Version
		{
			get { return 4.002M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// Drops the triggers on three tables, magasin, societe and monnaies, even though this
			// step's Table is only magasin.
			SQLExecuteNoError ("DROP TRIGGER pmagasin ON magasin;");
			SQLExecuteNoError ("DROP TRIGGER psociete ON societe;");
			SQLExecuteNoError ("DROP TRIGGER pmonnaies ON monnaies;");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("magasin", "fact_lib", "character varying(200)", "", true, true);

			this.ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Magasin_3_50.sql");

			Progress.Done++;
		}
	}
}
