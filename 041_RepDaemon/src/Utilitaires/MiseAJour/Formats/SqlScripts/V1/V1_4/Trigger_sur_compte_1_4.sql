-- Customer totals kept in step with their account lines (Membre_1_4, which has just rebuilt them):
-- a line adds its amount to the member total its payment kind falls in, by the masks of the step
-- (flag & 133693440: 3670016 avoir, 4194304 credit, 5242880 arrhes, 4718592 acompte, 5767168
-- bon cadeau, 1572864 cheque cadeau).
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
			totalavoir = totalavoir + CASE WHEN genre = 3670016 THEN sens * ligne.rg ELSE 0 END,
			totalcredit = totalcredit + CASE WHEN genre = 4194304 THEN sens * ligne.rg ELSE 0 END,
			totalarrhes = totalarrhes + CASE WHEN genre = 5242880 THEN sens * ligne.rg ELSE 0 END,
			totalacompte = totalacompte + CASE WHEN genre = 4718592 THEN sens * ligne.rg ELSE 0 END,
			totalboncad = totalboncad + CASE WHEN genre = 5767168 THEN sens * ligne.rg ELSE 0 END,
			totalchcad = totalchcad + CASE WHEN genre = 1572864 THEN sens * ligne.rg ELSE 0 END
		WHERE no_membre = ligne.no_membre;
	END LOOP;
	IF tg_op = 'DELETE' THEN RETURN old; END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER icompte AFTER INSERT OR UPDATE OR DELETE ON compte FOR EACH ROW EXECUTE PROCEDURE icompte();
