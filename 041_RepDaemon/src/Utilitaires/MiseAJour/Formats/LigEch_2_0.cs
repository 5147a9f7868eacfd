/*
 * Adds the integer column quarantaine to ligech with default 0, drops the type_ech column, and
 * installs the ligech trigger from its 2.0 script, all as one progress step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class LigEch_2_0 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 2;
            base.SQLCreateColumn("ligech", "quarantaine", "integer", "0", true, true);
            base.SQLExecuteNoError("ALTER TABLE ligech DROP COLUMN type_ech;");
            // The trigger script runs last, after type_ech is gone.
            base.ExecuteSQLScript(ConversionTraitment, "V2.V2_0.trigger_iligech_2_0.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "ligech";

        protected override decimal Version =>
            2.00004M;
    }
}
