/*
 * Runs the script V12.V12_02.tmpmodele_12_02.sql, then adds a tag column to barreent. Cleanup
 * drops the tmpmodele, tableprepare and tablepreparecritmod tables with CASCADE.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tmpmodele_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "tmpmodele";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.02927m;
            }
        }


        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also removes dependent objects, such as the tablepreparecritmod foreign key
            // to tableprepare.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tmpmodele cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tableprepare cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tablepreparecritmod cascade;");
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

             // The script comes first. The barreent change after it does not depend on the script.
             ExecuteSQLScript(ConversionTraitment, "V12.V12_02.tmpmodele_12_02.sql");


            // There is no IF NOT EXISTS, so on a second run this ADD COLUMN errors. It goes
            // through SQLExecuteNoError.
            SQLExecuteNoError("ALTER TABLE  barreent ADD COLUMN tag character varying(50);");

        }
    }
}
