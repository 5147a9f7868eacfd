/*
 * Adds two columns to enttra for version 2.0402: a boolean action column defaulting to false, and
 * a non-null tag column of up to 50 characters. Both count as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Enttra_2_04 : ConversionTable
    {
        protected override string Table { get { return "enttra"; } }
        protected override decimal Version { get { return 2.0402M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("enttra", "action", "boolean", "false", true, true);
            SQLExecuteNoError("ALTER TABLE enttra ADD COLUMN tag character varying(50) DEFAULT '' NOT NULL;");

            Progress.Done++;
        }
    }
}
