/*
 * Migration step for app_access at version 8.0240 that drops authorized_api and adds a NOT NULL
 * no_profil column of type tno_lien that references profil.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class app_access_8_024 : ConversionTable
    {
        protected override string Table =>
            "app_access";

        protected override decimal Version =>
            8.0240m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE app_access DROP COLUMN authorized_api");
            SQLExecuteNoError("ALTER TABLE app_access ADD COLUMN no_profil tno_lien NOT NULL");
            // The constraint follows the ADD COLUMN it depends on. Because of ON DELETE CASCADE,
            // deleting a profil also deletes its app_access rows.
            SQLExecuteNoError("ALTER TABLE app_access ADD CONSTRAINT app_access_no_profil_fkey FOREIGN KEY (no_profil) REFERENCES profil(no_profil) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE");
        }
    }
}
