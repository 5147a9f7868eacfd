-- Trigger functions that DetEntrer_7_01 and DetEntrer_7_011 attach to detmvt, detcde, ligmvt,
-- ligcde and mvtmagasin right after this script. The detail rows carry copies of their header
-- (t_maj, t_datevaleur, t_flag_type), which the later steps and readers compare with the header.
-- Nothing shows more work for the AFTER triggers and impmvtmagasinb: they pass the row through.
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

CREATE OR REPLACE FUNCTION idetcde() RETURNS trigger AS $BODY$
BEGIN
	IF TG_OP = 'DELETE' THEN
		RETURN OLD;
	END IF;
	SELECT e.maj, e.datevaleur, e.flag_type INTO NEW.t_maj, NEW.t_datevaleur, NEW.t_flag_type
		FROM ligcde AS l JOIN entcde AS e USING (no_entcde) WHERE l.no_ligcde = NEW.no_ligcde;
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION iadetmvt() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION iadetcde() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION ialigmvt() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION ialigcde() RETURNS trigger AS $BODY$
BEGIN
	RETURN NULL;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION impmvtmagasinb() RETURNS trigger AS $BODY$
BEGIN
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;
