/*
 * Brings the classification table to version 12.0201 by adding a json options column and filling
 * it; the cleanup step does nothing.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class classification_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "classification";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0201M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("classification", "options", "json");
            // Must run after the column creation because it references options; with no WHERE
            // clause every row, including any that already held a value, is set to the empty JSON
            // object.
            SQLExecute("UPDATE classification SET options = '{}'::json;");
        }
    }
}
