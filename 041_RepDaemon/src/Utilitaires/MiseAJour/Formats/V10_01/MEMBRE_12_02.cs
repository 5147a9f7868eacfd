/*
 * Adds a modifanniversaire column of type timestamp without time zone to membre for version
 * 12.0200, with one progress unit, DoTransaction returning true and no cleanup work.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class membre_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "membre";
            }
        }

        protected override decimal Version
        {
            get
            {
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
            Progress.Todo = 1;
            // Without time zone, values are stored exactly as given, with no offset kept and no
            // conversion applied on read.
            SQLCreateColumn("membre", "modifanniversaire", "timestamp without time zone");
        }
    }
}
