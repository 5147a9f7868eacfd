/*
 * Applies the cpt_compte conversion by running V1.V1_12.Cpt_Compte_1_12.sql as one progress step.
 * Table cpt_compte and Version 1.12008 are the values this step hands to ConversionTable.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Cpt_Compte_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.Cpt_Compte_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "cpt_compte";

        protected override decimal Version =>
            1.12008M;
    }
}
