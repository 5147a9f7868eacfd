/*
 * Converts the detvte table to version 5.10 by running the script V5.V5_10.DetVte_5_10.sql inside
 * a transaction, counting one unit of progress; cleanup does nothing.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DetVte_5_10 : ConversionTable
    {
        override protected string Table => "detvte";
        protected override decimal Version => 5.10000M;
        protected override bool DoTransaction() => true;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment) { }

        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_10.DetVte_5_10.sql");
        }
    }
}
