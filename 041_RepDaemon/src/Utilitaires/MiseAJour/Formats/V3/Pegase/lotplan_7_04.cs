/*
 * Conversion step for lotplan at version 7.04 that adds a bigint no_entmvt column and links it to
 * entmvt with a foreign key.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class lotplan_7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "lotplan"; }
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

            // The column is created first because ALTER TABLE ADD CONSTRAINT needs it to exist.
            this.SQLCreateColumn("lotplan", "no_entmvt", "bigint", null, false, true);
            // ON DELETE SET NULL keeps the lotplan when its entmvt row is removed and only clears
            // the link, while ON UPDATE CASCADE follows key changes.
            this.SQLExecuteNoError(@"ALTER TABLE lotplan ADD CONSTRAINT lotplan_no_entmvt_fkey FOREIGN KEY(no_entmvt)
                        REFERENCES entmvt(no_entmvt) MATCH SIMPLE
                        ON UPDATE CASCADE ON DELETE SET NULL;");
        }
    }
}
