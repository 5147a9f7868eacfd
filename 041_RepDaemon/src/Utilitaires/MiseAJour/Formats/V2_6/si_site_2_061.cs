/*
 * Conversion step on si_site at version 2.0612 that uses two scripts. Conversion runs
 * V2.V2_6.si_site_2_061.sql, and CleanUp runs V2.V2_6.si_site_clean_2_061.sql through
 * ExecuteSQLCleanScript.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_061 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }
        protected override decimal Version
        {
            get { return 2.0612M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// CleanUp uses ExecuteSQLCleanScript, a different call from the ExecuteSQLScript used in
        /// Conversion.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            ExecuteSQLCleanScript(CleanUpTraitment, "V2.V2_6.si_site_clean_2_061.sql");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.si_site_2_061.sql");

            Progress.Done++;
        }
    }
}
