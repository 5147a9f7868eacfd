/*
 * Runs the script V1.V1_12.Ref_famille_1_12.sql as one progress step, reported against table
 * ref_famille with version 1.12000.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Ref_Famille_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.Ref_famille_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "ref_famille";

        protected override decimal Version =>
            1.12000M;
    }
}
