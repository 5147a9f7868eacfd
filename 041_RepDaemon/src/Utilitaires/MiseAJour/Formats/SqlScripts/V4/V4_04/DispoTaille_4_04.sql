-- Sizes available per model variant (DispoTaille_4_04's clean-up drops the table, critmod.t_dispo
-- and the trigger pdispotaille, which the step creates after this script): a new availability
-- marks its variant available, as DispoTaille_4_042 does for the rows already there.
-- date_dispo is added by DispoTaille_4_041.
CREATE TABLE dispotaille (no_dispotaille BIGINT NOT NULL PRIMARY KEY, no_critmod BIGINT NOT NULL, no_libtaille BIGINT);
CREATE OR REPLACE FUNCTION pdispotaille() RETURNS trigger AS $BODY$
BEGIN
	UPDATE critmod SET t_dispo = true WHERE no_critmod = new.no_critmod AND t_dispo <> true;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
