/*
 * Adds the integer column priv to invent at version 2.0400, counted as one unit of progress.
 */
using System;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class Invent_2_04 : ConversionTable
    {
        protected override string Table => "invent";
        protected override decimal Version => 2.0400M;

        protected override bool DoTransaction() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Because the column is NOT NULL with DEFAULT 0, PostgreSQL fills every existing row
            // with 0, so the constraint holds even on a table that already has data.
            SQLExecuteNoError("ALTER TABLE invent ADD COLUMN priv INTEGER NOT NULL DEFAULT 0;");
            Progress.Done += 1;
        }
    }
}
