-- pmajetat(), which tmpmodele3_13_03 attaches to tmpmodele (before insert or update) right after
-- this script: it keeps tmpmodele.etat from retournetat() (fonction_13_03.sql); tmpmodele_15_00
-- rewrites every model to run it again.
CREATE OR REPLACE FUNCTION pmajetat() RETURNS trigger AS $BODY$
BEGIN
	NEW.etat = retournetat(NEW.no_critmod, NEW.modele::jsonb, NEW.erreur, NEW.iscde);
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;
