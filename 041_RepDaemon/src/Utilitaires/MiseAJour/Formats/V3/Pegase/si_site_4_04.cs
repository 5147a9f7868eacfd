/*
 * Runs the V4_04 si_site script for the si_site table at version 4.04107, the same value
 * internalqueuedworks_4_04 returns, and marks one unit of progress done.
 */
using System;

using TemplateObjet;
using TemplateObjet.API;
using LoadResources;

using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using norroZo;
using norteRo.Metier;
using norteRo.Metier.BaseSetup;
using RepDaemon.TachesCron;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class si_site_4_04 : ConversionTable
	{
		protected override string Table
		{
			get { return "si_site"; }
		}

		protected override decimal Version
		{
			get { return 4.04107M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V4.V4_04.si_site_4_04.sql");

			Progress.Done++;

		}
	}
}
