/*
 * Migration step for cp_carte at version 8.015 whose only work is the embedded script
 * V8.V8_01.CP_Carte_8_01.sql; DoTransaction answers false and CleanUp does nothing.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class CP_Carte_8_01 : ConversionTable
    {
        protected override string Table =>
            "cp_carte";

        protected override decimal Version =>
            8.015m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of progress, matching the single script run.
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_01.CP_Carte_8_01.sql");
        }
    }
}
