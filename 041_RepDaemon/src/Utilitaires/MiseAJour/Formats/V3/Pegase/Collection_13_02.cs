/*
 * Adds a season link and two analysis date columns to collection, then ties the link to saison
 * with a cascading foreign key and an index.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Collection_13_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "collection"; }
        }

        protected override decimal Version
        {
            get { return 13.0201m; }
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
			// All three columns must exist before the constraint and index below refer to
			// no_saison; on a rerun each ADD raises an error in PostgreSQL.
			SQLExecuteNoError("ALTER TABLE IF EXISTS collection ADD COLUMN no_saison bigint;");
			SQLExecuteNoError("ALTER TABLE IF EXISTS collection ADD COLUMN analysedatedebut date;");
			SQLExecuteNoError("ALTER TABLE IF EXISTS collection ADD COLUMN analysedatefin date;");
			// ON DELETE CASCADE means deleting a saison row also deletes its collections; ON
			// UPDATE CASCADE carries a changed no_saison over to them.
			SQLExecuteNoError(@"ALTER TABLE IF EXISTS collection
                    ADD CONSTRAINT collection_no_saison_fkey FOREIGN KEY (no_saison)
                    REFERENCES saison (no_saison) MATCH SIMPLE
                    ON UPDATE CASCADE
                    ON DELETE CASCADE;");
			SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_saison_collection_collection
                    ON collection USING btree
                    (no_saison ASC NULLS LAST)");
        }
    }
}
