-- Payment-schedule line trigger iligech (LigEch_2_0; CorrectionDelete_5_10 recreates the trigger on the same function).
-- Nothing in the code shows what the function does: it leaves the row as it is.
CREATE OR REPLACE FUNCTION iligech() RETURNS trigger AS $BODY$
BEGIN
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER iligech AFTER INSERT OR UPDATE ON ligech FOR EACH ROW EXECUTE PROCEDURE iligech();
