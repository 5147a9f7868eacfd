/*
 * Conversion step for the detentrer table, tagged 7.0401, that runs one embedded SQL script; it
 * returns false from DoTransaction and its clean-up does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DetEntrer_7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "detentrer"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            // 7.0401 sits just below the 7.0410 used by DetEntrer_7_041 for the same table, so the
            // two steps keep distinct numbers.
            get { return 7.0401M; }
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
            // One unit of progress is declared because the script run is the only step.
            Progress.Todo = 1;

            // Nouveaux types de mvt
            this.ExecuteSQLScript(ConversionTraitment, "V7.V7_04.DetEntrer_7_04.sql");
        }
    }
}
