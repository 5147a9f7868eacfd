/*
 * Conversion step for the definitions table at version 4.039. Conversion sets a progress total of
 * 1 and runs the V4_01 definitions script, with DoTransaction returning true. CleanUp drops the
 * definitions table through SQLExecuteNoError, the same executor the other steps use for
 * statements that may already have taken effect.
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
	internal class Definitions_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "definitions"; }
		}

		protected override decimal Version
		{
			get { return 4.039M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteNoError("DROP TABLE definitions");
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The V4_01 in the script name is just part of that name; it is not derived from
			// Version, which is 4.039.
			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_01.Definitions_4_01.sql");
		}
	}
}
