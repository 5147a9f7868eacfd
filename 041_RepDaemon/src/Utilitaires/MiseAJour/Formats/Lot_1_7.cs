/*
 * Runs the lot script V1.V1_7.Lot_1_7.sql as one progress step, reported against table lot with
 * version 1.07006.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Lot_1_7 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_7.Lot_1_7.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "lot";

        protected override decimal Version =>
            1.07006M;
    }
}
