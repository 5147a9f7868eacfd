/*
 * Upgrades the app_access table to version 11.0106. Conversion declares one progress step, adds a
 * multirep boolean column that defaults to false, and then runs the embedded script
 * V11.V11_01.app_access_11_01.sql. CleanUp does nothing.
 */
using RepClient;
using RepGestionBase;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class app_access_11_01 : ConversionTable
    {
        protected override string Table => "app_access";

        protected override decimal Version => 11.0106M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // IF EXISTS skips the statement when app_access is absent, and the column is added
            // before the script runs.
            SQLExecuteNoError("ALTER TABLE IF EXISTS app_access ADD COLUMN multirep boolean NOT NULL DEFAULT false; ");
            ExecuteSQLScript(ConversionTraitment, @"V11.V11_01.app_access_11_01.sql");
        }
    }
}
