-- Customer search words (Client_2_01, which then touches every customer's names so that this
-- trigger fills the table): one row per name of a customer, rewritten when the customer changes.
CREATE TABLE re_client (
	no_re_client BIGSERIAL NOT NULL PRIMARY KEY,
	no_membre BIGINT NOT NULL REFERENCES membre (no_membre) ON UPDATE CASCADE ON DELETE CASCADE,
	champ VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE OR REPLACE FUNCTION ire_client() RETURNS trigger AS $BODY$
BEGIN
	DELETE FROM re_client WHERE no_membre = new.no_membre;
	INSERT INTO re_client (no_membre, champ) SELECT new.no_membre, lower(c) FROM unnest(ARRAY[new.nom, new.prenom]) AS c WHERE c IS NOT NULL AND c <> '';
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER ire_client AFTER INSERT OR UPDATE ON membre FOR EACH ROW EXECUTE PROCEDURE ire_client();
