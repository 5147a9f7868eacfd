/*
 * Appends ', DateP.ValueAUneDate' to the paramsprincipauxfiltre value of params_profil at version
 * 4.0801.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_08
{
    public class MajFiltre_4_08 : ConversionTable
    {
        protected override string Table { get { return "MajFiltre"; } }
        protected override decimal Version { get { return 4.0801M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The key is compared after lower(), so any casing matches; the value is extended by
            // string concatenation with ||.
            SQLExecuteNoError("UPDATE params_profil set params_value = params_value || ', DateP.ValueAUneDate' WHERE lower(params_key) = 'paramsprincipauxfiltre';");
            Progress.Done++;
        }
    }
}
