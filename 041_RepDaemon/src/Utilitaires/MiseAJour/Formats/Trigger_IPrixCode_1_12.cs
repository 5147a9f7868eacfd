/*
 * Installs the prixcode triggers by running V1.V1_12.triggers_iprixcode_1_12.sql as one progress
 * step, reported against prixcode with version 1.12002.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Trigger_IPrixCode_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.triggers_iprixcode_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "prixcode";

        protected override decimal Version =>
            1.12002M;
    }
}
