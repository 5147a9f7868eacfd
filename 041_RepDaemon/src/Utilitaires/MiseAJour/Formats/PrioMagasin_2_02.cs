/*
 * Adds a flag column of type toption, defaulting to 0, to priomagasin for version 2.0201, counted
 * as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class PrioMagasin_2_02 : ConversionTable
    {
        protected override string Table { get { return "priomagasin"; } }
        protected override decimal Version { get { return 2.0201M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("priomagasin", "flag", "toption", "0", true, true);

            Progress.Done++;
        }
    }
}
