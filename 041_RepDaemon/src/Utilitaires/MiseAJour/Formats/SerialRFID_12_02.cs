/*
 * Conversion step for the serialrfid table that builds its structure from the embedded script
 * V12.V12_02.serialrfid_12_02.sql; its cleanup drops the table and, through CASCADE, any objects
 * that depend on it.
 */
using IOLicence;
using RepDaemon.Utilitaires.MiseAJour;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;
using static TemplateObjet.ProgressTraitment;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SerialRFID_12_02 : ConversionTable
    {
        protected override string Table { get { return "serialrfid"; } }
        protected override decimal Version { get { return 12.0293m; } }

        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS serialrfid cascade;");
        }
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of work is declared because the whole conversion is a single script run.
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, $"V12.V12_02.serialrfid_12_02.sql");
        }
	}
}
