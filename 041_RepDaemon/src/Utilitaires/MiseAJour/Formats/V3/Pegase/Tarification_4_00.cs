/*
 * Replaces the tarification table with an integer tarification column on membre. It removes every
 * foreign key and no_tarification column that points at the table, in membre, entprixbar,
 * critmodtypecarte and critmodchauto, then drops the table.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Tarification_4_00 : ConversionTable
    {
        protected override String Table { get { return "tarification"; } }

        /// <summary>
        /// decimal(40002, 0, 0, false, 4) is 40002 / 10^4 = 4.0002.
        /// </summary>
        protected override decimal Version { get { return new decimal(40002, 0, 0, false, 4); } }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The new integer column, with default 0, is added before the old link column is
            // dropped.
            SQLCreateColumn("membre", "tarification", "integer", "0", true, true);

            // In each table the constraint is dropped before its column, and the tarification
            // table is dropped last, after nothing refers to it.
            SQLExecuteNoError("ALTER TABLE membre DROP CONSTRAINT membre_no_tarification_fkey;");
            SQLExecuteNoError("ALTER TABLE membre DROP COLUMN no_tarification;");


            SQLExecuteNoError("ALTER TABLE entprixbar DROP CONSTRAINT entprixbar_no_tarification_fkey;");
            SQLExecuteNoError("ALTER TABLE entprixbar DROP COLUMN no_tarification;");

            SQLExecuteNoError("ALTER TABLE critmodtypecarte DROP CONSTRAINT critmodtypecarte_no_tarification_fkey;");
            SQLExecuteNoError("ALTER TABLE critmodtypecarte DROP COLUMN no_tarification;");

            SQLExecuteNoError("ALTER TABLE critmodchauto DROP CONSTRAINT critmodchauto_no_tarification_fkey;");
            SQLExecuteNoError("ALTER TABLE critmodchauto DROP COLUMN no_tarification;");

            SQLExecuteNoError("DROP TABLE tarification;");

            Progress.Done++;
        }
    }
}
