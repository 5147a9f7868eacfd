-- CritMod_4_00 runs it right after renaming every ipsrev column to t_ipsrev (EntPrixBar_4_00 runs
-- it again): the trigger ipsrevsetmodele on modele (Modele_3_04's function) must then work on
-- t_ipsrev, or every change of a model fails; so must ire_critmod on critmod (Critmod_2_01's
-- function) on t_updaterecherche, or every change of a criterion fails.
CREATE OR REPLACE FUNCTION ipsrevsetmodele() RETURNS trigger AS $BODY$
BEGIN
	IF (TG_OP = UPPER('UPDATE')) THEN
		IF ((old.t_ipsrev = new.t_ipsrev) AND (old.no_marque <> new.no_marque OR old.no_categorie1 <> new.no_categorie1 OR old.no_categorie2 <> new.no_categorie2 OR old.no_categorie3 <> new.no_categorie3 OR old.no_categorie4 <> new.no_categorie4 OR old.code_modele <> new.code_modele OR old.libelle <> new.libelle OR old.encombrement <> new.encombrement OR old.quarantaine <> new.quarantaine)) THEN
			new.t_ipsrev = 0;
		END IF;
	ELSE
		new.t_ipsrev = 0;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql VOLATILE;
CREATE OR REPLACE FUNCTION ire_critmod() RETURNS trigger AS $BODY$
BEGIN
	IF new.t_updaterecherche THEN
		DELETE FROM re_critmod WHERE no_critmod = new.no_critmod;
		INSERT INTO re_critmod (no_critmod, champ) SELECT new.no_critmod, lower(c) FROM unnest(ARRAY[new.code, new.libelle, (SELECT m.code_modele FROM modele AS m WHERE m.no_modele = new.no_modele), (SELECT m.libelle FROM modele AS m WHERE m.no_modele = new.no_modele)]) AS c WHERE c IS NOT NULL AND c <> '';
		new.t_updaterecherche = false;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
