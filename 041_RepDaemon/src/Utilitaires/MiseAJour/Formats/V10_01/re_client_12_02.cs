/*
 * Widens re_client.champ to character(255), then runs the script V12.V12_02.re_client_12_02.sql at
 * version 12.0204.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class re_client_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "re_client";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0204m;
            }
        }


        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // character(255) is fixed width, so stored values are blank-padded to 255 characters.
            // The type change comes before the script, which may rely on the new width.
            SQLExecute("ALTER TABLE re_client ALTER COLUMN champ TYPE character(255);");

            // Runs after the column change.
            ExecuteSQLScript(ConversionTraitment, "V12.V12_02.re_client_12_02.sql");



        }
    }
}
