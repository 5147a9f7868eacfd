/*
 * For si_site at version 3.001, runs V3.V3_0.si_site_3_001.sql as one progress unit and uses its
 * own clean script for the cleanup phase.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class si_site_3_001 : ConversionTable
    { 
        protected override string Table => "si_site";
        protected override decimal Version => 3.001M;

        protected override bool DoTransaction() => true;

        /// <summary>
        /// Only the clean script runs; the base cleanup is not invoked.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
            => ExecuteSQLCleanScript(CleanUpTraitment, "V3.V3_0.si_site_clean_3_001.sql");

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V3.V3_0.si_site_3_001.sql");
            Progress.Done += 1;
        }
    }
}
