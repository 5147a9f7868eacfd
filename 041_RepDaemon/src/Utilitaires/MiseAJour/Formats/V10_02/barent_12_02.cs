/*
 * Adds the lienauto and politiquedesaisie columns to barreent. The cleanup step does nothing.
 */
using RepGestionBase;
using System;
using RepCommon;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class barent_12_02 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)12.0201;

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
            // A boolean column, created with "false" as its fourth argument.
            this.SQLCreateColumn("barreent", "lienauto", "boolean", "false", false, true);
            // An integer column, created with null as its fourth argument, like most integer
            // columns in these conversions.
            this.SQLCreateColumn("barreent", "politiquedesaisie", "integer", null, false, true);
        }
    }
}
