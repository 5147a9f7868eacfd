/*
 * Runs the refedi script V1.V1_12.RefEdi_1_12.sql as one progress step, reported against table
 * refedi with version 1.12000.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class RefEdi_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.RefEdi_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "refedi";

        protected override decimal Version =>
            1.12000M;
    }
}
