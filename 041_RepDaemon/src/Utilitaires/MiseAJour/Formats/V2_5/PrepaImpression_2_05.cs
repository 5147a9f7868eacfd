/*
 * Adds the integer column nbetiquettes to prepaimpression at version 2.0505, passing 0 alongside
 * the type, and reports one unit of progress.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    class PrepaImpression_2_05 : ConversionTable
    {
        protected override string Table => "prepaimpression";
        protected override decimal Version => 2.0505M;
        protected override bool DoTransaction() => true;
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("prepaimpression", "nbetiquettes", "integer", "0", true, true);
            Progress.Done += 1;
        }
    }
}
