/*
 * Adds a NOT NULL integer quarantaine column with default 0 to prix_solde at version 2.0600,
 * counted as one progress unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class Prix_solde_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "prix_solde"; }
        }
        protected override decimal Version
        {
            get { return 2.0600M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // PostgreSQL fills existing rows with the default, so NOT NULL holds at once. Without
            // IF NOT EXISTS the statement fails when the column already exists; it is sent through
            // SQLExecuteNoError.
            SQLExecuteNoError("ALTER TABLE prix_solde ADD COLUMN quarantaine integer NOT NULL DEFAULT 0;");

            Progress.Done++;
        }
    }
}
