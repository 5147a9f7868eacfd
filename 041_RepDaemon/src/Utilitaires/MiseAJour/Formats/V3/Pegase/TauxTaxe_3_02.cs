/*
 * Moves tauxtaxe to version 3.0204 in one progress step. It drops the pbdatetaxe trigger, then
 * runs the bundled TauxTaxe_3_02 SQL script.
 */
using System;
using System.Data.Common;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
#region TauxTaxe 3.02

	internal class TauxTaxe_3_02 : ConversionTable
	{
		protected override string Table { get { return "tauxtaxe"; } }
		protected override decimal Version { get { return 3.0204m; } }


		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("DROP TRIGGER pbdatetaxe ON tauxtaxe;");

			// The script runs only after the trigger is gone.
			ExecuteSQLScript(ConversionTraitment, "V3.Pegase.TauxTaxe_3_02.sql");

			Progress.Done++;
		}
	}
#endregion //TauxTaxe_3.2

}
