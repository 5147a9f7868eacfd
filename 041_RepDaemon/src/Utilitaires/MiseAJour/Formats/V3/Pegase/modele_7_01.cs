/*
 * Conversion step tagged 7.01002 that adds an integer coderef column, with no default, to both
 * modele and critmod.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class modele_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "modele"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.01002M; }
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
            // The same name and type go on both tables; only this first call targets the table
            // named by Table.
            this.SQLCreateColumn("modele", "coderef", "integer", null, false, true);
            this.SQLCreateColumn("critmod", "coderef", "integer", null, false, true);
        }
    }
}
