/*
 * Extends promogroup to version 12.0201 with two boolean flags, remisemontant and tousles, and two
 * numeric(10,2) columns, montantbase and montantremise; cleanup is empty.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class PromoGroup_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "promogroup";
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
            SQLCreateColumn("promogroup", "remisemontant", "boolean");
            // numeric(10,2) holds up to eight digits before the point and two after, so
            // 99999999.99 is the largest value and 0.125 is stored rounded to 0.13.
            SQLCreateColumn("promogroup", "montantbase", "numeric(10,2)");
            SQLCreateColumn("promogroup", "montantremise", "numeric(10,2)");
            SQLCreateColumn("promogroup", "tousles", "boolean");
        }
    }
}
