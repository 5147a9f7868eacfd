/*
 * Runs the V4_04 Facture script for facture at version 4.041 and marks its single unit of progress
 * done.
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
	internal class Facture_4_041 : ConversionTable
	{
		protected override string Table
		{
			get { return "facture"; }
		}

		/// <summary>
		/// The empty override means the base CleanUp is not run for this step.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override decimal Version
		{
			get { return 4.041M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V4.V4_04.Facture_4_04.sql");

			Progress.Done++;
		}
	}
}
