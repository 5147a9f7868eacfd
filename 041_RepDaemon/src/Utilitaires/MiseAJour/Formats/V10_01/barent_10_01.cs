/*
 * Rebuilds barreent data from an embedded SQL script. The cleanup step drops both barreent and
 * barrecode if they exist. The Version literal carries six decimals, 10.013000.
 */
using RepGestionBase;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class barent_10_01 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)10.013000;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS keeps these drops from failing when a table is absent. barreent is dropped
            // before barrecode.
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS barreent;");
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS barrecode;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The script is found by its resource-style path, built from the V10 and V10_01 folder
            // segments plus the file name.
            this.ExecuteSQLScript(ConversionTraitment, "V10.V10_01.barreent_10_01.sql");
        }
    }
}
