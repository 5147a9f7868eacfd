/*
 * Adds the ensemble boolean and typeensemble varchar(50) columns to detvte for version 12.0200,
 * with DoTransaction returning true and an empty cleanup.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class detvte_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detvte";
            }
        }

        protected override decimal Version
        {
            get
            {
                // 12.0200M sorts below the 12.0201 to 12.0203 versions used by the other tables in
                // this folder.
                return 12.0200M;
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
            // Counts the conversion as one progress unit even though two column calls follow.
            Progress.Todo = 1;
            SQLCreateColumn("detvte", "ensemble", "boolean");
            SQLCreateColumn("detvte", "typeensemble", "varchar(50)");
        }
    }
}
