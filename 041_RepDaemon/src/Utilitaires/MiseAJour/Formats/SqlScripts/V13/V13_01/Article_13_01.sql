-- ilastmodifcritmod(), which getclassification_13_01 and Article_13_01 attach to
-- listesequencephoto (before insert or update) right after this script: a change of a photo
-- sequence marks the variants that show it as changed (critmod.t_lastmodif, which the catalogue
-- API and the PrestaShop link compare). The trigger idateinsertarticle they also make uses the
-- function of Article_8_021.sql.
CREATE OR REPLACE FUNCTION ilastmodifcritmod() RETURNS trigger AS $BODY$
BEGIN
	UPDATE critmod SET t_lastmodif = now() WHERE no_sequencephoto = NEW.no_sequencephoto;
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;
