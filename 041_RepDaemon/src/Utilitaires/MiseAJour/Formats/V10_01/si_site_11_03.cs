/*
 * Upgrades the si_site table by running the embedded script V11.V11_03.si_site_11_03.sql as one
 * progress step. It shares version 11.030 with code_11_03; DoTransaction returns false and CleanUp
 * is empty.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class si_site_11_03 : ConversionTable
    {
        protected override string Table => "si_site";

        protected override decimal Version => 11.030M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_03.si_site_11_03.sql");
        }
    }
}
