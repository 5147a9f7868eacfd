-- Magasin_3_50 (3.49) and Magasin_4_00 (4.002) drop the triggers pmagasin, psociete and
-- pmonnaies, add the copies t_symbole, t_symbole2 and t_nomsociete to magasin and run this script
-- before filling them: the triggers keep those copies up to date.
CREATE OR REPLACE FUNCTION pmagasin() RETURNS trigger AS $BODY$
BEGIN
	new.t_symbole = COALESCE((SELECT symbole FROM monnaies WHERE no_monnaies = new.no_monnaies), '');
	new.t_symbole2 = COALESCE((SELECT symbole FROM monnaies WHERE no_monnaies = new.no_double_monnaie), '');
	new.t_nomsociete = COALESCE((SELECT nom FROM societe WHERE no_societe = new.no_societe), '');
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
CREATE OR REPLACE FUNCTION psociete() RETURNS trigger AS $BODY$
BEGIN
	UPDATE magasin SET t_nomsociete = new.nom WHERE no_societe = new.no_societe AND t_nomsociete <> new.nom;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
CREATE OR REPLACE FUNCTION pmonnaies() RETURNS trigger AS $BODY$
BEGIN
	UPDATE magasin SET t_symbole = new.symbole WHERE no_monnaies = new.no_monnaies AND t_symbole <> new.symbole;
	UPDATE magasin SET t_symbole2 = new.symbole WHERE no_double_monnaie = new.no_monnaies AND t_symbole2 <> new.symbole;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
DROP TRIGGER IF EXISTS pmagasin ON magasin;
CREATE TRIGGER pmagasin BEFORE INSERT OR UPDATE ON magasin FOR EACH ROW EXECUTE PROCEDURE pmagasin();
DROP TRIGGER IF EXISTS psociete ON societe;
CREATE TRIGGER psociete AFTER UPDATE ON societe FOR EACH ROW EXECUTE PROCEDURE psociete();
DROP TRIGGER IF EXISTS pmonnaies ON monnaies;
CREATE TRIGGER pmonnaies AFTER UPDATE ON monnaies FOR EACH ROW EXECUTE PROCEDURE pmonnaies();
