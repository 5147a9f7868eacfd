/*
 * Runs the script V12.V12_02.photourl_12_02.sql at version 12.0201 without a transaction. Cleanup
 * drops the photourl and urlproduit tables.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class photourl_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "photourl";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0201m;
            }
        }


        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also removes objects that depend on these tables, such as foreign keys and
            // views. IF EXISTS lets the cleanup run when the tables were never created.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS photourl cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS urlproduit cascade;");
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // All schema changes for this conversion come from the script.
            ExecuteSQLScript(ConversionTraitment, "V12.V12_02.photourl_12_02.sql");

           

        }
    }
}
