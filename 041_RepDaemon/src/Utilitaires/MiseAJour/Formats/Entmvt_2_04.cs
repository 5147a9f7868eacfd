/*
 * Adds a boolean action column, defaulting to false, to entmvt for version 2.04 through
 * SQLCreateColumn, counted as a single progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Entmvt_2_04 : ConversionTable
    {
        protected override string Table { get { return "entmvt"; } }
        protected override decimal Version { get { return 2.04M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // colonne action
            SQLCreateColumn("entmvt", "action", "boolean", "false", true, true);

            Progress.Done++;
        }
    }
}
