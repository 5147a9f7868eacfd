/*
 * Conversion step for the Modele_ entry, tagged 7.0402, that runs one SQL script and then adds an
 * integer quarantaine column with default 0.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Modele__7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "Modele_"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.0402M; }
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

            // The script resource is named Modele_7_04.sql, with a single underscore, unlike the
            // class name.
            this.ExecuteSQLScript(ConversionTraitment, "V7.V7_04.Modele_7_04.sql");
            // The column goes onto lotplanmagasin, not onto the table that Table names.
            this.SQLCreateColumn("lotplanmagasin", "quarantaine", "integer", "0", false, true);
        }
    }
}
