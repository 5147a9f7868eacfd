-- Loaded by V2_6/si_site_3_001 (si_entcdecli, 3.0010), after it drops the trigger
-- ipsrevsetthememodele. What is shown: si_site_4_081 (4.081) drops the site change triggers
-- isichgmodele, isichgcritmod and isichgthememodele and their functions with plain statements,
-- so they exist by then. Their work is not shown: they only let the row through.
CREATE OR REPLACE FUNCTION isichgmodele() RETURNS trigger AS $BODY$
BEGIN
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
DROP TRIGGER IF EXISTS isichgmodele ON modele;
CREATE TRIGGER isichgmodele AFTER INSERT OR UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE isichgmodele();
CREATE OR REPLACE FUNCTION isichgcritmod() RETURNS trigger AS $BODY$
BEGIN
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
DROP TRIGGER IF EXISTS isichgcritmod ON critmod;
CREATE TRIGGER isichgcritmod AFTER INSERT OR UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE isichgcritmod();
CREATE OR REPLACE FUNCTION isichgthememodele() RETURNS trigger AS $BODY$
BEGIN
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
DROP TRIGGER IF EXISTS isichgthememodele ON thememodele;
CREATE TRIGGER isichgthememodele AFTER INSERT OR UPDATE ON thememodele FOR EACH ROW EXECUTE PROCEDURE isichgthememodele();
