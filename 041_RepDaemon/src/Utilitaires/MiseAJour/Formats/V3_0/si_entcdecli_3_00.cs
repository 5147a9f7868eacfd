/*
 * Adds the text columns tag and refrelais to si_entcdecli at version 3.0000, counted as one
 * progress unit.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class si_entcdecli_3_00 : ConversionTable
    {
        protected override string Table => "si_entcdecli";
        protected override decimal Version => 3.0000M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The widths differ: tag allows 50 characters and refrelais 20. Both calls pass an
            // empty default.
            SQLCreateColumn("si_entcdecli", "tag", "character varying(50)", "", true, true);
            SQLCreateColumn("si_entcdecli", "refrelais", "character varying(20)", "", true, true);
            Progress.Done += 1;
        }
    }
}
