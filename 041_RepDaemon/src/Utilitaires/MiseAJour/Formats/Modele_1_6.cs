/*
 * Runs the modele script V1.V1_6.Modele_1_6.sql as one progress step, reported against table
 * modele with version 1.06008.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Modele_1_6 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_6.Modele_1_6.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "modele";

        protected override decimal Version =>
            1.06008M;
    }
}
