/*
 * Runs the embedded script V2.V2_8.Modele_2_08.sql for modele at version 2.0800, counted as one
 * unit of progress.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_8
{
    class Modele_2_08 : ConversionTable
    {
        protected override string Table => "modele";
        protected override decimal Version => 2.0800M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V2.V2_8.Modele_2_08.sql");
            Progress.Done += 1;
        }
    }
}
