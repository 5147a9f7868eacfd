/*
 * Runs the Modele_4_0 script against modele at version 4.009 with DoTransaction returning true.
 * CleanUp is an empty override, and Conversion sets the progress total without incrementing Done.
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
	internal class Modele_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "modele"; }
		}

		protected override decimal Version
		{
			get { return 4.009M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Modele_4_0.sql");
		}
	}
}
