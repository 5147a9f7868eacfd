/*
 * Converts freepry through an embedded SQL script. The cleanup step drops re_freepry and freepry,
 * each only if it exists.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Freepry_10_01 : ConversionTable
    {
        protected override string Table => "Freepry";

        protected override decimal Version => (decimal)10.0108;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // re_freepry is dropped before freepry. With IF EXISTS, either statement succeeds when
            // its table is absent.
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS re_freepry;");
            this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS freepry;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The script name keeps the capital F, as used in the Table value.
            this.ExecuteSQLScript(ConversionTraitment, "V10.V10_01.Freepry_10_01.sql");
        }
    }
}
