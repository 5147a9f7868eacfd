-- ModifClient_3_06 adds t_lastmaj to familleclient, adresses, membre, carte and photo and drops
-- their old pmaj* triggers first: the triggers it runs this script for stamp t_lastmaj on each
-- change (the client and catalogue exports select what changed by t_lastmaj).
CREATE OR REPLACE FUNCTION pmajlastmaj() RETURNS trigger AS $BODY$
BEGIN
	new.t_lastmaj = now();
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
CREATE TRIGGER pmajfamilleclient BEFORE UPDATE ON familleclient FOR EACH ROW EXECUTE PROCEDURE pmajlastmaj();
CREATE TRIGGER pmajadresses BEFORE UPDATE ON adresses FOR EACH ROW EXECUTE PROCEDURE pmajlastmaj();
CREATE TRIGGER pmajmembre BEFORE UPDATE ON membre FOR EACH ROW EXECUTE PROCEDURE pmajlastmaj();
CREATE TRIGGER pmajcarte BEFORE UPDATE ON carte FOR EACH ROW EXECUTE PROCEDURE pmajlastmaj();
CREATE TRIGGER pmajphoto BEFORE UPDATE ON photo FOR EACH ROW EXECUTE PROCEDURE pmajlastmaj();
