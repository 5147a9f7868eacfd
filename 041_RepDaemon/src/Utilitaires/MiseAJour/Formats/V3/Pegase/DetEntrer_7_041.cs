/*
 * Second conversion step for the detentrer table, tagged 7.0410, which runs a single SQL script
 * from the V7_04 folder; DoTransaction returns false and the clean-up does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DetEntrer_7_041 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "detentrer"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            // The trailing zero only changes the written form: as a decimal 7.0410 equals 7.041,
            // and it stays above the 7.0401 of DetEntrer_7_04.
            get { return 7.0410M; }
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
            // Only one unit of progress, since the script is the whole conversion.
            Progress.Todo = 1;

            // ajoute le champ de tri
            this.ExecuteSQLScript(ConversionTraitment, "V7.V7_04.DetEntrer_7_041.sql");
        }
    }
}
