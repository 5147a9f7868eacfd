/*
 * Declares a conversion step for the customreports table at version 3.0502 that issues no SQL:
 * Conversion only sets the progress total to 1, and DoTransaction returns false, so no transaction
 * is requested.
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
	internal class CustomReports_3_05 : ConversionTable
	{
		protected override string Table
		{
			get { return "customreports"; }
		}

		protected override decimal Version
		{
			get { return 3.0502M; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
		}
	}
}
