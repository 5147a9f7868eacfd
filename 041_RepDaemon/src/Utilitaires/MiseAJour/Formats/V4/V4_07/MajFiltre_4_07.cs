/*
 * Appends ', Date.Mouvement' to the paramsprincipauxfiltre value of params_profil at version
 * 4.0701.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
    public class MajFiltre_4_07 : ConversionTable
    {
        protected override string Table { get { return "MajFiltre"; } }
        protected override decimal Version { get { return 4.0701M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // lower() makes the key match whatever its casing; rows with any other key are left
            // untouched.
            SQLExecuteNoError("UPDATE params_profil set params_value = params_value || ', Date.Mouvement' WHERE lower(params_key) = 'paramsprincipauxfiltre';");
            Progress.Done++;
        }
    }
}
