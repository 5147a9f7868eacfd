/*
 * Runs the embedded script V8.V8_06.detvte_8_06.sql for detvte at version 8.06, with DoTransaction
 * answering false and an empty CleanUp.
 */
using System;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class detvte_8_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detvte";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 8.0600M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The extra false argument is passed to ExecuteSQLScript, as in the other 8.06 steps;
            // Progress.Done is left unchanged after the script runs.
            this.ExecuteSQLScript(ConversionTraitment, "V8.V8_06.detvte_8_06.sql", false);
        }
    }
}
