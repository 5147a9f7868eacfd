/*
 * Moves the taxe table to version 3.02 in one progress step: it drops the libelle column and
 * changes ordre to integer.
 */
using System;
using System.Data.Common;
using TemplateObjet;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	#region Taxe 3.02

	internal class Taxe_3_02 : ConversionTable
	{
		protected override string Table { get { return "taxe"; } }
		protected override decimal Version { get { return 3.0200m; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("ALTER TABLE taxe DROP COLUMN libelle;");
			// ALTER COLUMN TYPE converts the stored values in place; a value that cannot be cast
			// makes the statement fail.
			SQLExecuteNoError("ALTER TABLE taxe ALTER COLUMN ordre TYPE integer;");

			Progress.Done++;
		}
	}

	#endregion //Taxe_3.0.2

}
