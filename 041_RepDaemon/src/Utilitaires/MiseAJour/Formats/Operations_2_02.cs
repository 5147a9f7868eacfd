/*
 * Reshapes operations for version 2.0204 in three stages. It deletes rows whose op_id is zero or
 * negative, then drops four numoperation columns and the erreur column. Finally it adds an integer
 * RS column defaulting to 0 and a no_magasins bigint array.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Operations_2_02 : ConversionTable
    {
        protected override string Table { get { return "operations"; } }
        protected override decimal Version { get { return 2.0204M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // ajout de la colonne RS          
            SQLExecuteNoError("DELETE FROM operations WHERE op_id <= 0");
            SQLExecuteNoError("ALTER TABLE operations DROP COLUMN numoperation_date");
            SQLExecuteNoError("ALTER TABLE operations DROP COLUMN numoperation_time");
            SQLExecuteNoError("ALTER TABLE operations DROP COLUMN numoperation_id");
            SQLExecuteNoError("ALTER TABLE operations DROP COLUMN numoperation_cpt");
            SQLExecuteNoError("ALTER TABLE operations DROP COLUMN erreur");

            SQLCreateColumn("operations", "RS", "integer", "0", true, true);
            // A bigint array column lets one operations row list several magasin numbers.
            SQLCreateColumn("operations", "no_magasins", "bigint[]", null, false, true);

            Progress.Done++;
        }
    }
}
