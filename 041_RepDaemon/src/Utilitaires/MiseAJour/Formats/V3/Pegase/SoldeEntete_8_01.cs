/*
 * Migration step keyed soldeentete at version 8.01 that renames that table's column typearondi to
 * typearrondi. It runs only that statement, with DoTransaction false and nothing to clean up.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class SoldeEntete_8_01 : ConversionTable
    {
        protected override string Table =>
            "soldeentete";

        protected override decimal Version =>
            8.01m;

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
            SQLExecuteNoError("ALTER TABLE soldeentete RENAME typearondi TO typearrondi;");
        }
    }
}
