-- EntVte_5_14 has just renamed the six customer totals of membre and familleclient to t_*: the
-- two V1 triggers that keep them (icompte on compte, until Achats_5_14Diff drops compte, and
-- pmembrecalcul on membre) read the new names from here on, else every update of a member fails.
-- (The clean-up also drops a trigger icomptemodreg that nothing else names; it is not made here.)
CREATE OR REPLACE FUNCTION pmembrecalcul() RETURNS trigger AS $BODY$
BEGIN
	IF old.no_familleclient IS NOT NULL THEN
		UPDATE familleclient SET t_totalavoir = t_totalavoir - old.t_totalavoir, t_totalcredit = t_totalcredit - old.t_totalcredit, t_totalarrhes = t_totalarrhes - old.t_totalarrhes,
			t_totalacompte = t_totalacompte - old.t_totalacompte, t_totalboncad = t_totalboncad - old.t_totalboncad, t_totalchcad = t_totalchcad - old.t_totalchcad
		WHERE no_familleclient = old.no_familleclient;
	END IF;
	IF new.no_familleclient IS NOT NULL THEN
		UPDATE familleclient SET t_totalavoir = t_totalavoir + new.t_totalavoir, t_totalcredit = t_totalcredit + new.t_totalcredit, t_totalarrhes = t_totalarrhes + new.t_totalarrhes,
			t_totalacompte = t_totalacompte + new.t_totalacompte, t_totalboncad = t_totalboncad + new.t_totalboncad, t_totalchcad = t_totalchcad + new.t_totalchcad
		WHERE no_familleclient = new.no_familleclient;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
CREATE OR REPLACE FUNCTION icompte() RETURNS trigger AS $BODY$
DECLARE
	sens INTEGER;
	ligne RECORD;
	genre INTEGER;
BEGIN
	FOR sens IN SELECT unnest(ARRAY[1, -1]) LOOP
		IF sens = 1 AND tg_op = 'DELETE' THEN CONTINUE; END IF;
		IF sens = -1 AND tg_op = 'INSERT' THEN CONTINUE; END IF;
		IF sens = 1 THEN ligne := new; ELSE ligne := old; END IF;
		SELECT r.flag & 133693440 INTO genre FROM reglement AS r WHERE r.no_reglement = ligne.no_reglement;
		UPDATE membre SET
			t_totalavoir = t_totalavoir + CASE WHEN genre = 3670016 THEN sens * ligne.rg ELSE 0 END,
			t_totalcredit = t_totalcredit + CASE WHEN genre = 4194304 THEN sens * ligne.rg ELSE 0 END,
			t_totalarrhes = t_totalarrhes + CASE WHEN genre = 5242880 THEN sens * ligne.rg ELSE 0 END,
			t_totalacompte = t_totalacompte + CASE WHEN genre = 4718592 THEN sens * ligne.rg ELSE 0 END,
			t_totalboncad = t_totalboncad + CASE WHEN genre = 5767168 THEN sens * ligne.rg ELSE 0 END,
			t_totalchcad = t_totalchcad + CASE WHEN genre = 1572864 THEN sens * ligne.rg ELSE 0 END
		WHERE no_membre = ligne.no_membre;
	END LOOP;
	IF tg_op = 'DELETE' THEN RETURN old; END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
