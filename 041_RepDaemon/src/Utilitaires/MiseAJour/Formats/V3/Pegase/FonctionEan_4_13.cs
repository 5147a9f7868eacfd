/*
 * Conversion step for the "fonctionean" table at version 4.1305; it runs inside a transaction and
 * executes one embedded SQL script, counted as a single progress unit.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase {
    class FonctionEan_4_13: ConversionTable
    {
        protected override string Table { get { return "fonctionean"; } }
        protected override decimal Version { get { return (decimal)4.1305; } }
		protected override bool DoTransaction()
		{
			return true;
		}
		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V4.V4_13.FonctionEan_4_13.sql");

			Progress.Done++;
        }
    }
}
