/*
 * Runs V1.V1_7.LotBis_1_7.sql as one progress step. The table name it reports is _view_critere
 * rather than lot.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class LotBis_1_7 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_7.LotBis_1_7.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "_view_critere";

        protected override decimal Version =>
            1.08416M;
    }
}
