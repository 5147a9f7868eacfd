/*
 * Conversion step for cachemembre at version 7.00 that adds a varchar(50) column named prefix with
 * no default value.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class cachemembre_7_00 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "cachemembre"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.00M; }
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
            Progress.Todo = 1;
            // Unlike every other SQLCreateColumn call in these steps, this one passes false as the
            // last argument; what that flag changes is decided inside SQLCreateColumn.
            this.SQLCreateColumn("cachemembre", "prefix", "varchar(50)", null, false, false);
        }
    }
}
