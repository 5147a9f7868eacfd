/*
 * Adds btree indexes on ligvte for the no_ligvteann and no_ligvtemodif columns. The cleanup step
 * does nothing.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V5.V5_04
{
    class ligvte_14_00 : ConversionTable
    {
        protected override string Table => "ligvte";

        protected override decimal Version => (decimal)14.04;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // IF NOT EXISTS turns a rerun into a no-op when the index name already exists. The
            // index is placed in the pg_default tablespace.
            this.SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_ligvteann_ligvte_ligvte
    ON ligvte USING btree
    (no_ligvteann ASC NULLS LAST)
    TABLESPACE pg_default;");

            // Same pattern as above, for the no_ligvtemodif column, with its own index name.
            this.SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_ligvtemodif_ligvte_ligvte
    ON ligvte USING btree
    (no_ligvtemodif ASC NULLS LAST)
    TABLESPACE pg_default;");
        }
    }
}
