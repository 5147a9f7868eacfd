/*
 * Adds the encombrement column to modele, then redefines the ipsrevsetmodele trigger function so
 * that a change to that column also resets ipsrev.
 */
using RepDaemon;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
	class Modele_3_04 : ConversionTable
	{
        protected override string Table { get { return "modele"; } }
        protected override decimal Version { get { return 3.0401M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // NOT NULL DEFAULT 0 fills every existing row with 0, so the trigger always has old
            // and new encombrement values to compare.
            string Script =
"ALTER TABLE modele ADD COLUMN encombrement INTEGER NOT NULL DEFAULT 0;";

            SQLExecute(Script);

			// On UPDATE, ipsrev is set to 0 only when the caller left it unchanged and at least
			// one listed column changed; on any other operation it is set to 0 unconditionally.
			SQLExecute(@"CREATE OR REPLACE FUNCTION ipsrevsetmodele()
  RETURNS trigger AS
$BODY$
    BEGIN
	IF (TG_OP = UPPER('UPDATE')) THEN
		IF ((old.ipsrev = new.ipsrev) AND (old.no_marque <> new.no_marque OR old.no_categorie1 <> new.no_categorie1 OR old.no_categorie2 <> new.no_categorie2 OR old.no_categorie3 <> new.no_categorie3 OR old.no_categorie4 <> new.no_categorie4 OR old.code_modele <> new.code_modele OR old.libelle <> new.libelle OR old.encombrement <> new.encombrement OR old.quarantaine <> new.quarantaine)) THEN
			new.ipsrev = 0;
		END IF;
	ELSE
		new.ipsrev = 0;
 	END IF;
    RETURN new; 
END
$BODY$
 LANGUAGE plpgsql VOLATILE;");
            Progress.Done++;
        }
    }
}
