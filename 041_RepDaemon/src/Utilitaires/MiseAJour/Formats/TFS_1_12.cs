/*
 * Runs a cleaning script first. It then adds an integer column quarantaine with default 0 to seven
 * tables, plus a smallint column flag_type to detmvt, and finally runs the main TFS script.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class TFS_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The cleaning script goes through ExecuteSQLCleanScript, not ExecuteSQLScript, and
            // runs before any column is added.
            base.ExecuteSQLCleanScript(ConversionTraitment, "V1.V1_12.TFS_1_12_clean.sql");
            base.SQLCreateColumn("detmvt", "flag_type", "smallint", "0", true, true);
            base.SQLCreateColumn("entcde", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("entmvt", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("si_entcdecli", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("si_colis", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("objectif", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("entvte", "quarantaine", "int", "0", true, true);
            base.SQLCreateColumn("enttra", "quarantaine", "int", "0", true, true);
            // The main script runs only after every column above has been created.
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.TFS_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "tfs";

        protected override decimal Version =>
            2.028M;
    }
}
