/*
 * Converts facture through an embedded SQL script. The cleanup step removes facturemodreg if that
 * table exists.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class facture_10_01 : ConversionTable
    {
        protected override string Table => "facture";

        protected override decimal Version => (decimal)10.010000;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS lets the cleanup run even when facturemodreg was never created.
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS facturemodreg;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V10.V10_01.facture_10_01.sql");
        }
    }
}
