/*
 * Adds lastmodif, cloture and compta to entvte, then runs the entvte 1.12 script, all as one
 * progress step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class EntVte_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The default is the date on which the conversion runs, formatted by FormatSQLDate. It
            // is fixed text, so every existing row gets that same date.
            base.SQLCreateColumn("entvte", "lastmodif", "timestamp", RepCommon.StringSQL.FormatSQLDate(System.DateTime.Now), true, true);
            base.SQLCreateColumn("entvte", "cloture", "boolean", "false", true, true);
            base.SQLCreateColumn("entvte", "compta", "boolean", "false", true, true);
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.EntVte_1_12.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "entvte";

        protected override decimal Version =>
            1.12001M;
    }
}
