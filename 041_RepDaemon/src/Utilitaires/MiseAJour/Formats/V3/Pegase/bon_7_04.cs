/*
 * Conversion step for the bon table at version 7.04 that adds an int column named reservation with
 * no default value; the clean-up does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class bon_7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "bon"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.04M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // This is the same table that bon_7_01 extended with transac_guid under 7.011; this
            // step touches only the reservation column.
            this.SQLCreateColumn("bon", "reservation", "int", null, false, true);
        }
    }
}
