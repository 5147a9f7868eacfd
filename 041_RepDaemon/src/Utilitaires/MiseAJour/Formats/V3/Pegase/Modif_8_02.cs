/*
 * Migration step for modif at version 8.0206 that runs V8.V8_02.modif_8_02.sql with DoTransaction
 * true.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class Modif_8_02 : ConversionTable
    {
        protected override string Table =>
            "modif";

        protected override decimal Version =>
            8.0206m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Drops four triggers, insertpmajcarte, insertpmajmembre, insertpmajadresses and
            // insertpmajfamilleclient, each on the table its name ends with; each DROP goes
            // through its own SQLExecuteCleanUp call.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER insertpmajcarte ON carte");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER insertpmajmembre ON membre");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER insertpmajadresses ON adresses");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER insertpmajfamilleclient ON familleclient");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.modif_8_02.sql");
        }
    }
}
