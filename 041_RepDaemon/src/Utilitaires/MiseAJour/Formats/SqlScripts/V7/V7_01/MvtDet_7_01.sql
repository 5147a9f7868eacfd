-- Trigger functions that MvtDet_7_01 attaches to mvtlig (iamvtlig, after update) and mvtdet
-- (iamvtdet, after insert or update) right after this script. Nothing shows more work for them.
CREATE OR REPLACE FUNCTION iamvtlig() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION iamvtdet() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;
