/*
 * Adds the metriqueqte and metriquepv columns, both with default 1, to mvtdet, detmvt and detcde.
 * It then runs the MvtDet_4_01.sql script and creates a BEFORE DELETE trigger on mvtdet that calls
 * deletemvtdet(). CleanUp drops a trigger with that same name and table.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MtvDet_4_01 : ConversionTable
    {
        protected override String Table { get { return "mvtdet"; } }

        /// <summary>
        /// decimal(4010096, 0, 0, false, 6) is 4010096 / 10^6 = 4.010096.
        /// </summary>
        protected override decimal Version { get { return new decimal(4010096, 0, 0, false, 6); } }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Removes the trigger named deletemvtdet on mvtdet, the one that Conversion creates at
            // its end.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER deletemvtdet ON mvtdet;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            //==========  Ajout des multi unité sur les mouvements
            SQLCreateColumn("mvtdet", "metriqueqte", "integer", "1", true, true);
            SQLCreateColumn("mvtdet", "metriquepv", "integer", "1", true, true);
            SQLCreateColumn("detmvt", "metriqueqte", "integer", "1", true, true);
            SQLCreateColumn("detmvt", "metriquepv", "integer", "1", true, true);
            SQLCreateColumn("detcde", "metriqueqte", "integer", "1", true, true);
            SQLCreateColumn("detcde", "metriquepv", "integer", "1", true, true);

            //Ajour du deleteMvtStock

            ExecuteSQLScript(ConversionTraitment, "V4.V4_01.MvtDet_4_01.sql");

            // Created after the script runs. PostgreSQL rejects CREATE TRIGGER if deletemvtdet()
            // does not exist yet, and the trigger fires once per deleted row, before the delete.
            SQLExecute("CREATE TRIGGER deletemvtdet BEFORE DELETE ON mvtdet FOR EACH ROW  EXECUTE PROCEDURE deletemvtdet();");

            Progress.Done++;
        }
    }
}
