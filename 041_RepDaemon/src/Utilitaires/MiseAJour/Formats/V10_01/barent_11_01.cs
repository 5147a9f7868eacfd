/*
 * Upgrades barreent at version 11.0192 by running the embedded script
 * V11.V11_01.barreent_11_01.sql as one step. Unlike the other steps here, its CleanUp does real
 * work: it drops barrelien, barrecode and barreent through SQLExecuteCleanUp.
 */
using RepGestionBase;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class barent_11_01 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => 11.0192M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS makes each drop a no-op when the table is absent. In PostgreSQL, CASCADE
            // also removes dependent objects such as foreign keys that point at the table.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS barrelien CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS barrecode CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS barreent CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_01.barreent_11_01.sql");
        }
    }
}
