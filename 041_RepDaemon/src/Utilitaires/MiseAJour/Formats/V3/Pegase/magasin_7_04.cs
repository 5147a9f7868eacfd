/*
 * Conversion step for magasin at version 7.04 that adds a smallint ordermagasin column and fills
 * it from code_magasin, giving stores an initial order.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class magasin_7_04 : ConversionTable
    {
        /// *********************************************
        protected override string Table
        {
            get { return "magasin"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.04M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

            // ordonancement des magasin
            this.SQLCreateColumn("magasin", "ordermagasin", "smallint", "0", true, true);
            // Each store's order starts equal to its code: code 12 gives ordermagasin 12. A
            // smallint holds values up to 32767.
            this.SQLExecuteNoError("UPDATE magasin set ordermagasin = code_magasin");
        }
    }
}
