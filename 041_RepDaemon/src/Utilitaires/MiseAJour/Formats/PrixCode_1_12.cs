/*
 * Renames the column no_reccode of prixcode to no_prixcode in one ALTER, as a single progress
 * step. The data in the column stays under the new name.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class PrixCode_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLExecuteNoError("ALTER TABLE prixcode RENAME no_reccode  TO no_prixcode;");
            Progress.Done++;
        }

        protected override string Table =>
            "prixcode";

        protected override decimal Version =>
            1.12000M;
    }
}
