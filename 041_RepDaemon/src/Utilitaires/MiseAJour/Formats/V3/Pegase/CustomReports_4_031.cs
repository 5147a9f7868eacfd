/*
 * Conversion step for customreports at version 4.031 that runs the named script
 * "V4.V4_03.CustomReports_4_031.sql" through ExecuteSQLScript, with DoTransaction returning true
 * so a transaction is requested.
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
	internal class CustomReports_4_031 : ConversionTable
	{
		protected override string Table
		{
			get { return "customreports"; }
		}

		protected override decimal Version
		{
			// 4.03100M compares equal to 4.031; the trailing zeros change only the decimal's
			// scale.
			get { return 4.03100M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V4.V4_03.CustomReports_4_031.sql");
		}
	}
}
