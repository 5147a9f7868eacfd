-- Label copies of modcrit kept in step (ModCrit_1_4, which drops these triggers, rebuilds the
-- copies and runs this): a category or level renamed, or a model or criterion moved to another
-- one, rewrites modcrit.categorieN / niveauN. The rank (1 to 4) is the trigger argument.
CREATE OR REPLACE FUNCTION imodcritcategorie() RETURNS trigger AS $BODY$
DECLARE
	rang TEXT := TG_ARGV[0];
	num BIGINT := (to_jsonb(new) ->> ('no_categorie' || rang))::bigint;
BEGIN
	IF TG_TABLE_NAME = 'modele' THEN
		EXECUTE format('UPDATE modcrit SET categorie%s = (SELECT libelle FROM categorie%s WHERE no_categorie%s = $1) WHERE no_modele = $2', rang, rang, rang) USING num, new.no_modele;
	ELSE
		EXECUTE format('UPDATE modcrit SET categorie%s = $1 WHERE no_modele IN (SELECT no_modele FROM modele WHERE no_categorie%s = $2)', rang, rang) USING new.libelle, num;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION imodcritniveau() RETURNS trigger AS $BODY$
DECLARE
	rang TEXT := TG_ARGV[0];
	num BIGINT := (to_jsonb(new) ->> ('no_niveau' || rang))::bigint;
BEGIN
	IF TG_TABLE_NAME = 'critmod' THEN
		EXECUTE format('UPDATE modcrit SET niveau%s = (SELECT libelle FROM niveau%s WHERE no_niveau%s = $1) WHERE no_critmod = $2', rang, rang, rang) USING num, new.no_critmod;
	ELSE
		EXECUTE format('UPDATE modcrit SET niveau%s = $1 WHERE no_critmod IN (SELECT no_critmod FROM critmod WHERE no_niveau%s = $2)', rang, rang) USING new.libelle, num;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER icategorie1 AFTER UPDATE ON categorie1 FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('1');
CREATE TRIGGER icategorie2 AFTER UPDATE ON categorie2 FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('2');
CREATE TRIGGER icategorie3 AFTER UPDATE ON categorie3 FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('3');
CREATE TRIGGER icategorie4 AFTER UPDATE ON categorie4 FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('4');
CREATE TRIGGER icategorie1 AFTER UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('1');
CREATE TRIGGER icategorie2 AFTER UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('2');
CREATE TRIGGER icategorie3 AFTER UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('3');
CREATE TRIGGER icategorie4 AFTER UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE imodcritcategorie('4');
CREATE TRIGGER iniveau1 AFTER UPDATE ON niveau1 FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('1');
CREATE TRIGGER iniveau2 AFTER UPDATE ON niveau2 FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('2');
CREATE TRIGGER iniveau3 AFTER UPDATE ON niveau3 FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('3');
CREATE TRIGGER iniveau4 AFTER UPDATE ON niveau4 FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('4');
CREATE TRIGGER iniveau1 AFTER UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('1');
CREATE TRIGGER iniveau2 AFTER UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('2');
CREATE TRIGGER iniveau3 AFTER UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('3');
CREATE TRIGGER iniveau4 AFTER UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE imodcritniveau('4');
