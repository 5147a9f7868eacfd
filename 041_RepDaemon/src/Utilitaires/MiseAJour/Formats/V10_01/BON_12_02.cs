/*
 * Upgrades the bon table to format version 12.0202 by adding the pluscher boolean and seuil
 * numeric columns during conversion, and by renaming a pluschere column to pluscher during
 * cleanup.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Bon_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "bon";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0202M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS guards only the table; PostgreSQL still raises an error on RENAME when the
            // pluschere column itself is absent.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS public.bon  RENAME pluschere TO pluscher;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("bon", "pluscher", "boolean");
            SQLCreateColumn("bon", "seuil", "numeric(16,4)");
        }
    }
}
