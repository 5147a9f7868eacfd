/*
 * Migrates the operations table to a new numbering. Databases older than 1.0801 get a sequential
 * oa for each row, a derived primary key op_id and the new columns p_nur, erreur, maj and
 * date_insert, and they lose their old key columns. Newer databases only gain date_insert if it is
 * missing. Both paths then rebuild four indexes and drop the ioaoperation trigger, its function
 * and rep_request. DoTransaction returns true, and OnAfterUpdate vacuums the table afterwards.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class operations_1_8 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Only the full migration depends on CurrentVersion; the index rebuild below runs on
            // both paths.
            if (base.CurrentVersion < 1.0801M)
            {
                base.SQLExecute("ALTER TABLE operations ADD COLUMN oa BIGINT");
                try
                {
                    // The helper numbers rows 1, 2, 3 and so on in chainemaj order through a
                    // temporary sequence, matching each row on its four numoperation fields.
                    // Quotes are doubled because the body is itself a quoted string.
                    base.SQLExecute("CREATE FUNCTION create_op_oa() RETURNS VARCHAR AS 'DECLARE v_rec RECORD; BEGIN CREATE SEQUENCE op_oa_seq; FOR v_rec IN (SELECT * FROM operations ORDER BY chainemaj) LOOP UPDATE operations AS op SET oa = NEXTVAL(''op_oa_seq'') WHERE op.numoperation_date = v_rec.numoperation_date AND op.numoperation_time = v_rec.numoperation_time AND op.numoperation_id = v_rec.numoperation_id AND op.numoperation_cpt = v_rec.numoperation_cpt; END LOOP; DROP SEQUENCE op_oa_seq; RETURN ''Update completed!''; END;' LANGUAGE 'plpgsql';");
                    base.SQLExecute("SELECT create_op_oa();");
                }
                finally
                {
                    // The finally block drops the helper whether the numbering succeeded or threw.
                    base.SQLExecuteNoError("DROP FUNCTION IF EXISTS create_op_oa()");
                }
                // NOT NULL and UNIQUE are added only after every row has its oa.
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN oa SET NOT NULL");
                base.SQLExecute("ALTER TABLE operations ADD CONSTRAINT operations_oa_key UNIQUE(oa)");
                base.SQLExecute("ALTER TABLE operations ADD COLUMN op_id BIGINT");
                base.SQLExecute("ALTER TABLE operations ADD COLUMN p_nur INTEGER NOT NULL DEFAULT '0'");
                base.SQLExecute("UPDATE operations SET p_nur = controlid");
                // Rows whose controlid was -1 take the value of _RepDaemon.Environment.NUR
                // instead.
                base.SQLExecute($"UPDATE operations SET p_nur = '{_RepDaemon.Environment.NUR}' WHERE p_nur = -1");
                base.SQLExecute("ALTER TABLE operations ADD COLUMN erreur TEXT NOT NULL DEFAULT ''");
                base.SQLExecute("UPDATE operations SET erreur = tagerreur");
                base.SQLExecute("ALTER TABLE operations ADD COLUMN maj TIMESTAMP");
                base.SQLExecute("ALTER TABLE operations ADD COLUMN date_insert TIMESTAMP");
                base.SQLExecute($"UPDATE operations SET maj = '{RepCommon.StringSQL.FormatSQLDateTime(System.DateTime.Now)}'");
                base.SQLExecute("UPDATE operations SET date_insert = numoperation_date");
                // Shifting by 14 bits leaves the low 14 bits at zero, so oa 3 gives op_id 49152.
                base.SQLExecute("UPDATE operations SET op_id = oa << 14");
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN op_id SET NOT NULL");
                // The old primary key is dropped before op_id takes its place.
                base.SQLExecute("ALTER TABLE operations DROP CONSTRAINT operations_pkey");
                base.SQLExecute("ALTER TABLE operations ADD CONSTRAINT operations_pkey PRIMARY KEY (op_id)");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN securite");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN keymaj_date");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN keymaj_time");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN keymaj_cpt");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN keymaj_id");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN chainemaj");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN controlid");
                base.SQLExecute("ALTER TABLE operations DROP COLUMN tagerreur");
                // The old numoperation columns are kept, now nullable, and the ix_oldkeys index
                // below still covers them.
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN numoperation_date DROP NOT NULL");
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN numoperation_time DROP NOT NULL");
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN numoperation_id DROP NOT NULL");
                base.SQLExecute("ALTER TABLE operations ALTER COLUMN numoperation_cpt DROP NOT NULL");
            }
            else
            {
                try
                {
                    // The savepoint lets a failing ADD COLUMN, for instance when date_insert
                    // already exists, be rolled back on its own instead of aborting the
                    // surrounding transaction.
                    base.SQLExecute("SAVEPOINT sp_date_insert");
                    base.SQLExecute("ALTER TABLE operations ADD COLUMN date_insert TIMESTAMP");
                    base.SQLExecute("RELEASE SAVEPOINT sp_date_insert");
                }
                catch
                {
                    base.SQLExecuteNoError("ROLLBACK TO SAVEPOINT sp_date_insert");
                }
            }
            // Dropping with IF EXISTS first lets the rebuild work whether or not the indexes are
            // already present.
            base.SQLExecute("DROP INDEX IF EXISTS ix_oa_operations");
            base.SQLExecute("DROP INDEX IF EXISTS ix_op_id_operations");
            base.SQLExecute("DROP INDEX IF EXISTS ix_oldkeys_operations");
            base.SQLExecute("DROP INDEX IF EXISTS ix_date_insert_op_id_operations");
            base.SQLExecute("CREATE INDEX ix_oa_operations ON operations USING btree (oa)");
            // The index splits op_id into its low 14 bits and the bits above them: 49152 gives 0
            // and 3.
            base.SQLExecute("CREATE INDEX ix_op_id_operations ON operations USING btree ((op_id&16383), (op_id>>14))");
            base.SQLExecute("CREATE INDEX ix_oldkeys_operations ON operations USING btree (numoperation_date, numoperation_time, numoperation_id, numoperation_cpt)");
            base.SQLExecute("CREATE INDEX ix_date_insert_op_id_operations ON operations USING btree (date_insert, (op_id&16383), (op_id>>14))");
            base.SQLExecute("DROP TRIGGER IF EXISTS ioaoperation ON operations");
            base.SQLExecute("DROP FUNCTION IF EXISTS ioaoperation()");
            base.SQLExecute("DROP TABLE IF EXISTS rep_request");
            Progress.Done++;
        }

        /// <summary>
        /// The SAVEPOINT statements in Conversion only work inside a transaction block.
        /// </summary>
        protected override bool DoTransaction() => 
            true;

        protected override void OnAfterUpdate()
        {
            base.OnAfterUpdate();
            // VACUUM ANALYZE reclaims the space left by the many rewritten rows and refreshes
            // planner statistics. PostgreSQL refuses VACUUM inside a transaction block, so it is
            // not part of Conversion.
            base.SQLExecute("VACUUM ANALYZE operations");
        }

        protected override string Table =>
            "operations";

        protected override decimal Version =>
            1.0808M;
    }
}
