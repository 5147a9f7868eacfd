-- retournetat(no_critmod, modele, erreur, iscde): the state of an imported model. fonction_13_03's
-- clean-up drops its older forms; the delayed difftmpmodele3_13_03 sets every tmpmodele.etat with
-- it, and the trigger of tmpmodele3_13_03.sql keeps it. Nothing shows how a state is worked out:
-- every model gets the column's default state, 0.
CREATE OR REPLACE FUNCTION retournetat(bigint, jsonb, character varying, boolean) RETURNS integer AS $BODY$
	SELECT 0
$BODY$ LANGUAGE sql STABLE;
