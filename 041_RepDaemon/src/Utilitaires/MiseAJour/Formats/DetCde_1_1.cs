/*
 * Adds the column qtegratuite to detcde through SQLCreateColumn, typed tqte with '0' as its
 * default, counted as one progress step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class DetCde_1_1 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLCreateColumn("detcde", "qtegratuite", "tqte", "0", true, true);
            Progress.Done++;
        }

        protected override string Table =>
            "detcde";

        protected override decimal Version =>
            1.10000M;
    }
}
