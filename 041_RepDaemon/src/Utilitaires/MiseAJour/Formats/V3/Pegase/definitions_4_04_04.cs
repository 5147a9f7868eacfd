/*
 * At version 4.0404, Conversion only marks its single progress unit done. CleanUp runs the base
 * cleanup and then adds a protected integer column, default 0, to definitions.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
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
	internal class definitions_4_04_04 : ConversionTable
	{
		protected override string Table
		{
			get { return "definitions"; }
		}

		protected override decimal Version
		{
			get { return 4.04040M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// Base cleanup runs first, and the column is added afterwards.
			base.CleanUp(CleanUpTraitment);

			SQLExecuteNoError("ALTER TABLE definitions ADD COLUMN protected INTEGER NOT NULL DEFAULT 0");
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			Progress.Done++;
		}
	}
}
