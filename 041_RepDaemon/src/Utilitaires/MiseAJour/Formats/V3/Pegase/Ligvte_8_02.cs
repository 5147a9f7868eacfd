/*
 * Migration step keyed on ligvte at version 8.0201 that gives four tables a bigint keytlr column
 * and a btree index on it named ix_<table>_keytlr: ligvte, entcde, entmvt and mvtmagasin.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class Ligvte_8_02 : ConversionTable
    {
        protected override string Table =>
            "ligvte";

        protected override decimal Version =>
            8.0201m;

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
            // Each index statement follows its SQLCreateColumn call, since an index on keytlr
            // needs the column to exist; the four column-and-index pairs do not depend on one
            // another.
            SQLCreateColumn("ligvte", "keytlr", "bigint", null, false, true);
            SQLExecuteNoError("CREATE INDEX ix_ligvte_keytlr ON ligvte USING btree (keytlr);");

            SQLCreateColumn("entcde", "keytlr", "bigint", null, false, true);
            SQLExecuteNoError("CREATE INDEX ix_entcde_keytlr ON entcde USING btree (keytlr);");

            SQLCreateColumn("entmvt", "keytlr", "bigint", null, false, true);
            SQLExecuteNoError("CREATE INDEX ix_entmvt_keytlr ON entmvt USING btree (keytlr);");

            SQLCreateColumn("mvtmagasin", "keytlr", "bigint", null, false, true);
            SQLExecuteNoError("CREATE INDEX ix_mvtmagasin_keytlr ON mvtmagasin USING btree (keytlr);");
        }
    }
}
