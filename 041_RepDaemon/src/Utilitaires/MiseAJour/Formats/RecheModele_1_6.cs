/*
 * Drops rechmodele with CASCADE, which also removes objects that depend on it, then runs
 * V1.V1_6.RechModele_1_6.sql. Because the drop comes first, the script starts without the old
 * table.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class RecheModele_1_6 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLExecuteNoError("drop table rechmodele cascade;");
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_6.RechModele_1_6.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "rechmodele";

        protected override decimal Version =>
            1.060006M;
    }
}
