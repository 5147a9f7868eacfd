/*
 * Replaces triggers on dispotaille at version 9.001. CleanUp drops pdispotaille and ibdispotaille;
 * Conversion runs the script V8.V8_06.dispotaille_9_00.sql and then creates pdispotaille again.
 */
using System.ComponentModel.DataAnnotations;
using System;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class dispotaille_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "dispotaille"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.001M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pdispotaille ON dispotaille;");
            // Only pdispotaille is created again below. ibdispotaille gets no replacement in this
            // step.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER ibdispotaille ON dispotaille;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.dispotaille_9_00.sql", true);
            // This runs after the script, so the function pdispotaille() must exist by then. The
            // trigger fires once per row after each insert or update.
            SQLExecute("CREATE TRIGGER pdispotaille AFTER  UPDATE OR INSERT ON dispotaille FOR EACH ROW  EXECUTE PROCEDURE pdispotaille();");
        }
    }
}
