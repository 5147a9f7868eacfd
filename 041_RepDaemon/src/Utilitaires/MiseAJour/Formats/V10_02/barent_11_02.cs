/*
 * Adds a urllog column to barreent in one conversion step. The cleanup step does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class barent_11_02 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)11.020300;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // varchar(128) limits urllog to 128 characters. The call passes "" and the flags false
            // and true.
            this.SQLCreateColumn("barreent", "urllog", "varchar(128)", "", false, true);

        }
    }
}
