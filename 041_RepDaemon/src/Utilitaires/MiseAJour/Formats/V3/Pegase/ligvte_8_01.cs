/*
 * Migration step keyed ligvte at version 8.0102 that runs V8.V8_01.Ligvte_8_01.sql. Its CleanUp
 * drops the tables lienligvte and ligvtelien, each in its own SQLExecuteCleanUp call.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class ligvte_8_01 : ConversionTable
    {
        protected override string Table =>
            "ligvte";

        protected override decimal Version =>
            8.0102m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE lienligvte;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE ligvtelien;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_01.Ligvte_8_01.sql");
        }
    }
}
