/*
 * Migrates magasin to version 12.0203, replacing the single horaires column with a start and end
 * column for each weekday, plus longitude and latitude columns. Every new column is varchar(10),
 * and all are created before horaires is dropped.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Magasin_12_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "magasin";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0203M;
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
            // One progress unit covers sixteen column creations and the drop.
            Progress.Todo = 1;
            // Coordinates are kept as text of at most ten characters, not as numeric values.
            SQLCreateColumn("magasin", "longitude", "character varying(10)");
            SQLCreateColumn("magasin", "latitude", "character varying(10)");

            // Each day gets an _hd and _hf pair, Sunday first through Saturday.
            SQLCreateColumn("magasin", "dimanche_hd", "character varying(10)");
            SQLCreateColumn("magasin", "dimanche_hf", "character varying(10)");

            SQLCreateColumn("magasin", "lundi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "lundi_hf", "character varying(10)");

            SQLCreateColumn("magasin", "mardi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "mardi_hf", "character varying(10)");

            SQLCreateColumn("magasin", "mercredi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "mercredi_hf", "character varying(10)");

            SQLCreateColumn("magasin", "jeudi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "jeudi_hf", "character varying(10)");

            SQLCreateColumn("magasin", "vendredi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "vendredi_hf", "character varying(10)");

            SQLCreateColumn("magasin", "samedi_hd", "character varying(10)");
            SQLCreateColumn("magasin", "samedi_hf", "character varying(10)");

            // Both IF EXISTS clauses let a rerun pass once horaires is gone, and only this
            // statement goes through SQLExecuteNoError. Nothing here copies horaires into the day
            // columns, so its values are discarded.
            SQLExecuteNoError(@"ALTER TABLE IF EXISTS magasin DROP COLUMN IF EXISTS horaires;");

        }
    }
}
