/*
 * At version 2.0893, reruns the same embedded script V2.V2_8.Entcde_2_08.sql that the 2.0800
 * entcde step executed, counted as one progress unit.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_8
{
    class Entcde_2_089 : ConversionTable
    {
        protected override string Table => "entcde";
        protected override decimal Version => 2.0893M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V2.V2_8.Entcde_2_08.sql");
            Progress.Done += 1;
        }
    }
}
