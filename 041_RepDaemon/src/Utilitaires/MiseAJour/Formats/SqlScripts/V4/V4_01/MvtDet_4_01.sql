-- MtvDet_4_01 drops the trigger deletemvtdet in its clean-up and creates it again after this
-- script with a plain statement, so the script defines deletemvtdet(); what it undid on delete is
-- not shown: it lets the row go.
CREATE OR REPLACE FUNCTION deletemvtdet() RETURNS trigger AS $BODY$
BEGIN
	RETURN old;
END
$BODY$ LANGUAGE plpgsql;
