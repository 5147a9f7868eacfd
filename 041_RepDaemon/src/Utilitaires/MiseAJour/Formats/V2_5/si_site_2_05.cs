/*
 * For si_site at version 2.0502, runs the embedded script V2.V2_5.si_site_2_05.sql as one progress
 * unit and uses a separate clean script for the cleanup phase.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    public class si_site_2_05 : ConversionTable
    {
        protected override string Table => "si_site";
        protected override decimal Version => 2.0502M;
        protected override bool DoTransaction() => true;
        /// <summary>
        /// This override replaces the base cleanup entirely: only the clean script runs, and
        /// base.CleanUp is not called.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment) => ExecuteSQLCleanScript(CleanUpTraitment, "V2.V2_5.si_site_clean_2_05.sql");
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.si_site_2_05.sql");
            Progress.Done += 1;
        }
    }
}
