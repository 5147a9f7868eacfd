/*
 * Adds two columns to enttra in one progress step: flag2, typed toption with default 0, and the
 * boolean annulation with default false.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class EntTra_1_4 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLCreateColumn("enttra", "flag2", "toption", "0", true, true);
            base.SQLCreateColumn("enttra", "annulation", "boolean", "false", true, true);
            Progress.Done++;
        }

        protected override string Table =>
            "enttra";

        protected override decimal Version =>
            1.04001M;
    }
}
