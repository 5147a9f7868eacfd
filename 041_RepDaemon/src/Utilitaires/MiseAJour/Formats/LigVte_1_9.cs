/*
 * Installs the ligvte trigger by running V1.V1_9.TriggerLigvte_1_9.sql. Progress is raised once,
 * after the script returns.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class LigVte_1_9 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 5;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_9.TriggerLigvte_1_9.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "ligvte";

        protected override decimal Version =>
            1.09000M;
    }
}
