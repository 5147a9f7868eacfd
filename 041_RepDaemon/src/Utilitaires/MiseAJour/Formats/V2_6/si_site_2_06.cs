/*
 * Converts si_site to version 2.0608 as one progress step by running the embedded script
 * V2.V2_6.si_site_2_06.sql. Its CleanUp runs the matching si_site_clean_2_06.sql script, and
 * DoTransaction returns true.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 2.0608m;}
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            ExecuteSQLCleanScript(CleanUpTraitment, "V2.V2_6.si_site_clean_2_06.sql");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.si_site_2_06.sql");
            
            Progress.Done++;
        }
    }
}
