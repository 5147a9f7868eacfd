/*
 * Runs the script V12.V12_02.userguid_12_02.sql at version 12.0202 without a transaction. Cleanup
 * drops the userguid table with CASCADE.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class userguid_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "userguid";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0202m;
            }
        }


        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also removes foreign keys or views that depend on userguid, and IF EXISTS
            // makes the drop a no-op when the table is absent.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS userguid cascade;");
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The table's structure comes entirely from this script.
            ExecuteSQLScript(ConversionTraitment, "V12.V12_02.userguid_12_02.sql");
        }
    }
}
