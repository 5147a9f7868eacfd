/*
 * Adds the boolean column compta to entmvt through SQLCreateColumn with default false, so existing
 * rows start as false. This counts as one progress step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class EntMvt_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLCreateColumn("entmvt", "compta", "boolean", "false", true, true);
            Progress.Done++;
        }

        protected override string Table =>
            "entmvt";

        protected override decimal Version =>
            1.12000M;
    }
}
