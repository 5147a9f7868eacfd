-- idetmvt(): entcde_8_06's clean-up drops it and it recreates the trigger idetmvt on detmvt right
-- after this script, so the function comes back here as DetEntrer_7_01 made it (the detail copies
-- maj, datevaleur and flag_type of its receipt). EntCde_8_02's clean-up also drops
-- misejourlien(bigint, bigint, integer, integer), which nothing calls.
CREATE OR REPLACE FUNCTION idetmvt() RETURNS trigger AS $BODY$
BEGIN
	IF TG_OP = 'DELETE' THEN
		RETURN OLD;
	END IF;
	SELECT e.maj, e.datevaleur, e.flag_type INTO NEW.t_maj, NEW.t_datevaleur, NEW.t_flag_type
		FROM ligmvt AS l JOIN entmvt AS e USING (no_entmvt) WHERE l.no_ligmvt = NEW.no_ligmvt;
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;
