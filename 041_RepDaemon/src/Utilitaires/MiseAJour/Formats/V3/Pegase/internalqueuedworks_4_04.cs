/*
 * Runs the V4_04 internalqueuedworks script at version 4.04107 for the internalqueuedworks table.
 * DoTransaction returns true, and one unit of progress is marked done after the script.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using Filters;
using LoadResources;

using norroZo;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class internalqueuedworks_4_04 : ConversionTable
	{
		protected override string Table
		{
			get { return "internalqueuedworks"; }
		}

		protected override decimal Version
		{
			get { return 4.04107M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V4.V4_04.internalqueuedworks_4_04.sql");

			Progress.Done++;
		}
	}
}
