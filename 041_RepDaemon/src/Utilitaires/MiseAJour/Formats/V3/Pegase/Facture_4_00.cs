/*
 * Extends the facture table at version 4.001 by adding four columns, then running the Facture_4_0
 * script. CleanUp is overridden with an empty body. Progress counts one unit, marked done at the
 * end.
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
	internal class Facture_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "facture"; }
		}

		protected override decimal Version
		{
			get { return 4.001M; }
		}

		/// <summary>
		/// Because this override is empty and does not call base.CleanUp, cleanup for this step
		/// does nothing.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("facture", "note", "text", "", true, true);
			this.SQLCreateColumn("facture", "t_pvttc", "numeric(14,4)", "0", true, true);
			this.SQLCreateColumn("facture", "t_pvht", "numeric(14,4)", "0", true, true);
			// Unlike the other three columns, dateimpression gets a null default and different
			// flags.
			this.SQLCreateColumn("facture", "dateimpression", "date", null, false, true);

			// Runs after the four columns are added, so the script sees them.
			this.ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Facture_4_0.sql");

			Progress.Done++;
		}
	}
}
