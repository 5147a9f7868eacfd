/*
 * Adds a tag column of type character varying(50) to the ligcde, ligmvt and mvtlig tables. The
 * cleanup step does nothing.
 */
using RepGestionBase;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tagligne_12_01 : ConversionTable
    {
        protected override string Table => "tagligne";

        protected override decimal Version => (decimal)12.010;

        protected override bool DoTransaction()
        {
            // Returns true, unlike every other conversion in this document.
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // ALTER TABLE IF EXISTS skips a missing table. ADD COLUMN has no IF NOT EXISTS, so on
            // a table that already has tag the statement errors. That is why it is sent through
            // SQLExecuteNoError.
            this.SQLExecuteNoError("ALTER TABLE IF EXISTS ligcde ADD COLUMN tag character varying(50);");
            this.SQLExecuteNoError("ALTER TABLE IF EXISTS ligmvt ADD COLUMN tag character varying(50);");
            this.SQLExecuteNoError("ALTER TABLE IF EXISTS mvtlig ADD COLUMN tag character varying(50);");
        }
    }
}
