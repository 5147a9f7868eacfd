/*
 * Adds a no_magasin link from serialrfid to magasin and fills it for existing rows, with no script
 * and nothing to clean up.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;
using static TemplateObjet.ProgressTraitment;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SerialRFID_13_02 : ConversionTable
    {
        protected override string Table { get { return "serialrfid"; } }
        protected override decimal Version { get { return 13.0203m; } }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The column must exist before the foreign key and the update below can refer to it;
            // IF EXISTS skips the change when serialrfid is absent.
            SQLExecuteNoError($"ALTER TABLE IF EXISTS serialrfid    ADD COLUMN no_magasin bigint;");
            // ON DELETE SET NULL clears the link instead of removing serialrfid rows when a
            // magasin is deleted.
            SQLExecuteNoError("ALTER TABLE IF EXISTS serialrfid\r\n                    ADD CONSTRAINT serialrfid_no_magasin_fkey FOREIGN KEY (no_magasin)\r\n                    REFERENCES magasin (no_magasin) MATCH SIMPLE\r\n                    ON UPDATE CASCADE\r\n                    ON DELETE SET NULL;");
            // Every row gets the magasin whose code_magasin is 0; if no such row exists, COALESCE
            // falls back to 16384.
            SQLExecuteNoError($@"UPDATE serialrfid set no_magasin = COALESCE((SELECT no_magasin FROM magasin WHERE code_magasin = 0), 16384)");
        }
	}
}
