/*
 * Adds a boolean affiliation column with default false to fournisseur for version 5.09, inside a
 * transaction, counting one progress unit, with an empty cleanup.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Fournisseur_5_09 : ConversionTable
    {
        override protected string Table => "fournisseur";
        protected override decimal Version => 5.09000M;
        protected override bool DoTransaction() => true;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment) { }

        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("fournisseur", "affiliation", "boolean", "false", true, false);
        }
    }
}
