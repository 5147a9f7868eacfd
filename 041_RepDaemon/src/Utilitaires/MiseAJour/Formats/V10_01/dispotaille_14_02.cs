/*
 * Brings table dispotaille to version 14.0203. It adds columns libelle and ftaille, makes
 * no_libtaille nullable, links no_libtaille to libtaille with a foreign key, then runs script
 * V14.V14_02.dispotaille_14_02.sql. CleanUp drops that same foreign key,
 * dispotaille_no_libtaille_fkey, and the trigger bdispotaille by name.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class dispotaille_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "dispotaille"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(14.0203);
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS dispotaille DROP CONSTRAINT IF EXISTS dispotaille_no_libtaille_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER IF EXISTS bdispotaille ON dispotaille;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            SQLCreateColumn("dispotaille", "libelle", "character varying(20)", null, false, true);
            SQLCreateColumn("dispotaille", "ftaille", "numeric(12,4)", null, false, true);
            // The foreign key below uses ON DELETE SET NULL, which writes NULL into no_libtaille
            // when the referenced libtaille row is deleted. While the column is still NOT NULL,
            // that delete would fail instead.
            SQLExecuteNoError("ALTER TABLE IF EXISTS dispotaille ALTER COLUMN no_libtaille DROP NOT NULL;");
            SQLExecute(@"ALTER TABLE IF EXISTS dispotaille
            ADD CONSTRAINT dispotaille_no_libtaille_fkey FOREIGN KEY(no_libtaille)
            REFERENCES libtaille(no_libtaille) MATCH SIMPLE
            ON UPDATE CASCADE
            ON DELETE SET NULL;");

            ExecuteSQLScript(ConversionTraitment, "V14.V14_02.dispotaille_14_02.sql");
        }
    }

}
