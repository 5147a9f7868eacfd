-- t_lastmaj (added by t_lastmaj_8_02 just before) is the date of the last change that the
-- catalogue API and the PrestaShop link compare; its clean-up drops the triggers below.
CREATE OR REPLACE FUNCTION pmajt_lastmaj() RETURNS trigger AS $BODY$
BEGIN
	NEW.t_lastmaj = now();
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;

DROP TRIGGER IF EXISTS pmajcompterpassage ON compterpassage;
CREATE TRIGGER pmajcompterpassage BEFORE INSERT OR UPDATE ON compterpassage FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajclidiffusionlien ON clidiffusionlien;
CREATE TRIGGER pmajclidiffusionlien BEFORE INSERT OR UPDATE ON clidiffusionlien FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON niveau1;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON niveau1 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON niveau2;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON niveau2 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON niveau3;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON niveau3 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON niveau4;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON niveau4 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON categorie1;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON categorie1 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON categorie2;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON categorie2 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON categorie3;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON categorie3 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON categorie4;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON categorie4 FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajlibelle ON saison;
CREATE TRIGGER pmajlibelle BEFORE INSERT OR UPDATE ON saison FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajcritmod ON critmod;
CREATE TRIGGER pmajcritmod BEFORE INSERT OR UPDATE ON critmod FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
DROP TRIGGER IF EXISTS pmajmodele ON modele;
CREATE TRIGGER pmajmodele BEFORE INSERT OR UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
