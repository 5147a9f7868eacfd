-- Customer-family totals (Membre_1_4 gives familleclient the same totals as membre): a change of
-- a member total is carried to the totals of its family.
CREATE OR REPLACE FUNCTION pmembrecalcul() RETURNS trigger AS $BODY$
BEGIN
	IF old.no_familleclient IS NOT NULL THEN
		UPDATE familleclient SET totalavoir = totalavoir - old.totalavoir, totalcredit = totalcredit - old.totalcredit, totalarrhes = totalarrhes - old.totalarrhes,
			totalacompte = totalacompte - old.totalacompte, totalboncad = totalboncad - old.totalboncad, totalchcad = totalchcad - old.totalchcad
		WHERE no_familleclient = old.no_familleclient;
	END IF;
	IF new.no_familleclient IS NOT NULL THEN
		UPDATE familleclient SET totalavoir = totalavoir + new.totalavoir, totalcredit = totalcredit + new.totalcredit, totalarrhes = totalarrhes + new.totalarrhes,
			totalacompte = totalacompte + new.totalacompte, totalboncad = totalboncad + new.totalboncad, totalchcad = totalchcad + new.totalchcad
		WHERE no_familleclient = new.no_familleclient;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER pmembrecalcul AFTER UPDATE ON membre FOR EACH ROW EXECUTE PROCEDURE pmembrecalcul();
