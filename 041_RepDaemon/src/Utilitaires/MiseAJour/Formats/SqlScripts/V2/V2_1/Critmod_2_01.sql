-- Model search words (Modele_2_01, which then adds critmod.updaterecherche and sets it on every
-- criterion): a criterion flagged for update has its code and labels rewritten here, then the
-- flag is cleared.
CREATE TABLE re_critmod (
	no_re_critmod BIGSERIAL NOT NULL PRIMARY KEY,
	no_critmod BIGINT NOT NULL REFERENCES critmod (no_critmod) ON UPDATE CASCADE ON DELETE CASCADE,
	champ VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE OR REPLACE FUNCTION ire_critmod() RETURNS trigger AS $BODY$
BEGIN
	IF new.updaterecherche THEN
		DELETE FROM re_critmod WHERE no_critmod = new.no_critmod;
		INSERT INTO re_critmod (no_critmod, champ) SELECT new.no_critmod, lower(c) FROM unnest(ARRAY[new.code, new.libelle, (SELECT m.code_modele FROM modele AS m WHERE m.no_modele = new.no_modele), (SELECT m.libelle FROM modele AS m WHERE m.no_modele = new.no_modele)]) AS c WHERE c IS NOT NULL AND c <> '';
		new.updaterecherche = false;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER ire_critmod BEFORE UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE ire_critmod();
