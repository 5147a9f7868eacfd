/*
 * Conversion step for the bon table at version 7.011 that only adds a varchar(64) column,
 * transac_guid, with no default value.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class bon_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "bon"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.011M; }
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
        protected override void Conversion(TemplateObjet.ProgressTraitment ct, ProgressConversion Progress)
        {
            // One unit of progress, matching the single column creation.
            Progress.Todo = 1;
            // Passes null as the default, where the integer columns in these steps pass "0".
            this.SQLCreateColumn("bon", "transac_guid", "varchar(64)", null, false, true);
        }
    }
}
