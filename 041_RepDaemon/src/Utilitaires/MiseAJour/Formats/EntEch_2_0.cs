/*
 * Adds the integer column quarantaine to entech with default 0, then removes the no_groupe_taxe
 * column together with its index.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class EntEch_2_0 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 3;
            base.SQLCreateColumn("entech", "quarantaine", "integer", "0", true, true);
            // The index is dropped before the column it covers.
            base.SQLExecuteNoError("DROP INDEX ix_groupe_taxe_entech_entech;");
            base.SQLExecuteNoError("ALTER TABLE entech DROP COLUMN no_groupe_taxe;");
            Progress.Done++;
        }

        protected override string Table =>
            "entech";

        protected override decimal Version =>
            2.00000M;
    }
}
