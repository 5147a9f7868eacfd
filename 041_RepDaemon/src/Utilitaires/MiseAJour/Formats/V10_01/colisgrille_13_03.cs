/*
 * Links colisgrille to marque and lets critmod reference up to four colisgrille rows. It adds the
 * columns, indexes each new column, then adds foreign keys. On colisgrille the key cascades on
 * update and on delete. On critmod the keys cascade on update and restrict on delete. The columns
 * are created before the indexes and keys that name them.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class colisgrille_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "colisgrille";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0305m;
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
            // Both new columns are nullable with no default, so existing rows start with no marque
            // and no colors.
            SQLCreateColumn("colisgrille", "no_marque", "bigint", null, false, false);
            SQLCreateColumn("colisgrille", "colors", "varchar (250)", null, false, false);

            // IF NOT EXISTS lets this index statement be repeated without error.
            SQLExecute(@"CREATE INDEX IF NOT EXISTS ix_no_marque_marque_colisgrille_colisgrille
	ON colisgrille USING btree
	(no_marque ASC NULLS LAST)
	TABLESPACE pg_default;");

            // This foreign key goes through SQLExecuteNoError and has no IF NOT EXISTS. ON DELETE
            // CASCADE means deleting a marque also deletes its colisgrille rows.
            SQLExecuteNoError("alter table colisgrille add CONSTRAINT colisgrille_no_marque_fkey foreign key (no_marque) references marque (no_marque) on update cascade on delete cascade;");

                       


            // Each of the four slots is a separate nullable bigint, and each slot gets its own
            // index and foreign key below.
            SQLCreateColumn("critmod", "no_colisgrille1", "bigint", null, false, false);
            SQLCreateColumn("critmod", "no_colisgrille2", "bigint", null, false, false);
            SQLCreateColumn("critmod", "no_colisgrille3", "bigint", null, false, false);
            SQLCreateColumn("critmod", "no_colisgrille4", "bigint", null, false, false);

            // One btree index per slot, so a lookup on any one slot can use an index.
            SQLExecute(@"CREATE INDEX IF NOT EXISTS ix_no_colisgrille1_critmod_critmod ON critmod USING btree (no_colisgrille1 ASC NULLS LAST)");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS ix_no_colisgrille2_critmod_critmod ON critmod USING btree (no_colisgrille2 ASC NULLS LAST)");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS ix_no_colisgrille3_critmod_critmod ON critmod USING btree (no_colisgrille3 ASC NULLS LAST)");
            SQLExecute(@"CREATE INDEX IF NOT EXISTS ix_no_colisgrille4_critmod_critmod ON critmod USING btree (no_colisgrille4 ASC NULLS LAST)");


            // Because of ON DELETE RESTRICT, a colisgrille row cannot be deleted while any critmod
            // row names it in any of the four slots. ON UPDATE CASCADE rewrites the slot when the
            // key changes.
            SQLExecute(@"ALTER TABLE critmod ADD CONSTRAINT critmod_no_colisgrille1_fkey FOREIGN KEY (no_colisgrille1) REFERENCES colisgrille (no_colisgrille) ON UPDATE CASCADE ON DELETE RESTRICT");
            SQLExecute(@"ALTER TABLE critmod ADD CONSTRAINT critmod_no_colisgrille2_fkey FOREIGN KEY (no_colisgrille2) REFERENCES colisgrille (no_colisgrille) ON UPDATE CASCADE ON DELETE RESTRICT");
            SQLExecute(@"ALTER TABLE critmod ADD CONSTRAINT critmod_no_colisgrille3_fkey FOREIGN KEY (no_colisgrille3) REFERENCES colisgrille (no_colisgrille) ON UPDATE CASCADE ON DELETE RESTRICT");
            SQLExecute(@"ALTER TABLE critmod ADD CONSTRAINT critmod_no_colisgrille4_fkey FOREIGN KEY (no_colisgrille4) REFERENCES colisgrille (no_colisgrille) ON UPDATE CASCADE ON DELETE RESTRICT");
        }
    }
}
