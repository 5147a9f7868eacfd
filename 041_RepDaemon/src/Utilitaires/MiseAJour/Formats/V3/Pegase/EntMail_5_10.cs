/*
 * Drops the entmail table for version 5.10 through SQLExecuteNoError, outside a transaction,
 * counting one unit of progress; cleanup does nothing.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class EntMail_5_10 : ConversionTable
    {
        override protected string Table => "entmail";
        protected override decimal Version => 5.10000M;
        protected override bool DoTransaction() => false;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("DROP TABLE entmail;");
        }
    }
}
