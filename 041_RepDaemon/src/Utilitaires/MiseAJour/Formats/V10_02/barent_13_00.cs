/*
 * Adds an option column of type character varying(128) to barreent in one conversion step.
 */
using RepGestionBase;
using System;
using RepCommon;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class barent_13_00 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)13.0000;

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
            // The fourth argument is "", the same pattern urllog uses in barent_11_02.
            this.SQLCreateColumn("barreent", "option", "character varying(128)", "", false, true);
        }
    }
}
