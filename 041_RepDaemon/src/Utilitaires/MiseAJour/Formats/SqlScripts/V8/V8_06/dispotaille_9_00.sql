-- pdispotaille(), which dispotaille_9_00 attaches to dispotaille (after insert or update) right
-- after this script. Nothing shows more work for it.
CREATE OR REPLACE FUNCTION pdispotaille() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;
