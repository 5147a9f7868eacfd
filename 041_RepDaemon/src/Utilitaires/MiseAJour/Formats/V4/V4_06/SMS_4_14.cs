using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour de la table SMS
    /// </summary>
    public class SMS_4_14 : ConversionTable
    {
        /// <summary>
        /// Var table.
        /// </summary>
        protected override string Table
        {
            get
            {
                return "sms";
            }
        }

        /// <summary>
        /// Spécifie la version à joindre.
        /// </summary>
        /// <value>The version.</value>
        protected override decimal Version
        {
            get
            {
                return 4.1401M;
            }
        }


        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Cleanup drops the old one-argument getvalidtelforsms(character) signature. Its
            // replacement, if any, comes from the script run in Conversion.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION getvalidtelforsms(character);");
        }
        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V4.V4_14.SMS_4_14.sql");

            Progress.Done++;
        }


    }
}
