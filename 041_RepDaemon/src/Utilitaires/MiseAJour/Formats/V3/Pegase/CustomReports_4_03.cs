/*
 * An empty conversion step for customreports at version 4.0302: DoTransaction returns false, and
 * Conversion sets the progress total to 1 without running any statement or script.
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
	internal class CustomReports_4_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "customreports"; }
		}

		protected override decimal Version
		{
			get { return 4.0302M; }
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
