/*
 * Adds a zonage column to dispotaille in one conversion step. The cleanup step does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class dispotaille_10_01 : ConversionTable
    {
        protected override string Table => "dispotaille";

        protected override decimal Version => (decimal)10.010000;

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

            // The column type is varchar(50), so it holds at most 50 characters. The two flags
            // passed are false and true, whereas app_access_10_01 passes true and true.
            SQLCreateColumn("dispotaille", "zonage", "varchar(50)", "", false, true);
        }
    }
}
