-- ientvte(), which ModeEcole_7_05 attaches to entvte (before insert) right after this script,
-- before it makes entvte.datecreate NOT NULL without a default: a sale inserted without its
-- creation date gets today's.
CREATE OR REPLACE FUNCTION ientvte() RETURNS trigger AS $BODY$
BEGIN
	IF NEW.datecreate IS NULL THEN
		NEW.datecreate = CURRENT_DATE;
	END IF;
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;
