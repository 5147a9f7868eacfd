/*
 * Upgrades detmvt to version 3.0100, since new decimal(30100, 0, 0, false, 4) is 30100 divided by
 * 10^4. It drops trigger idetmvt, runs a script, backfills flag_type and recreates the trigger.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_01
{
    class DetMvt_3_01 : ConversionTable
    {
        protected override string Table
        {
            get { return "detmvt"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(30100, 0, 0, false, 4);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            SQLExecuteNoError("DROP TRIGGER IF EXISTS idetmvt ON detmvt;");
            ExecuteSQLScript(ConversionTraitment, "V3.V3_01.DetMvt_3_01.sql");

            // Takes flag_type from the entmvt row reached through ligmvt. The trigger was dropped
            // first, so idetmvt() does not fire on each updated row. A row with no matching ligmvt
            // or entmvt gets NULL.
            SQLExecuteNoError("UPDATE detmvt SET flag_type = (SELECT e.flag_type FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_ligmvt = detmvt.no_ligmvt) WHERE flag_type = 0;");
            SQLExecute("CREATE TRIGGER idetmvt BEFORE INSERT OR UPDATE ON detmvt FOR EACH ROW EXECUTE PROCEDURE idetmvt();");
            
            Progress.Done++;
        }
    }
}
