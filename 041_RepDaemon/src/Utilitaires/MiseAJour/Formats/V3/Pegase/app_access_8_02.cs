/*
 * Migration step for app_access at version 8.0230 that runs V8.V8_02.app_access_8.02.sql with
 * DoTransaction true; its CleanUp does nothing.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class app_access_8_02 : ConversionTable
    {
        protected override string Table =>
            "app_access";

        protected override decimal Version =>
            8.0230m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.app_access_8.02.sql");
        }
    }
}
