/*
 * Widens the libelle column of prepaimpression to VARCHAR(255) at version 4.03 inside a requested
 * transaction, using SQLExecuteNoError, and counts one unit of progress.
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
	internal class PrepaImpression_4_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "prepaimpression"; }
		}

		protected override decimal Version
		{
			get { return 4.03000000M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("ALTER TABLE prepaimpression ALTER COLUMN libelle SET DATA TYPE VARCHAR(255)");

			Progress.Done++;
		}
	}
}
