/*
 * Adds a date_modified timestamp to imessageprofil, stamps every existing row with the current
 * time, and then makes the column NOT NULL. This runs as one progress unit at version 2.0700.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_7
{
    class IMessageProfil_2_07 : ConversionTable
    {
        protected override string Table
        {
            get { return "imessageprofil"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0700M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // 'epoch' is PostgreSQL's input for 1970-01-01 00:00:00.
            SQLCreateColumn("imessageprofil", "date_modified", "timestamp without time zone", "epoch", false, false);
            SQLExecute("UPDATE imessageprofil SET date_modified = current_timestamp");
            // This must follow the UPDATE, because SET NOT NULL fails while any row still holds
            // NULL.
            SQLExecute("ALTER TABLE imessageprofil ALTER COLUMN date_modified SET NOT NULL");

            Progress.Done++;
        }
    }
}
