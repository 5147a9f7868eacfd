-- Installed by MvtEnt_4_00 after the bulk update: a movement detail takes its t_ copies of the
-- movement's type, sub-type, direction and value date when it is written (Article_4_03,
-- MvtDet_4_041 and the invoice steps select details by t_typeent / t_sens; pmvtmagasinapres, from
-- MvtDet_4_03.sql, carries a later change of the movement's state and date).
CREATE OR REPLACE FUNCTION imvtdet() RETURNS trigger AS $BODY$
BEGIN
	SELECT COALESCE(m.typeent, 0), COALESCE(m.soustype, 0), COALESCE(m.sens, 0), m.datevaleur
		INTO new.t_typeent, new.t_soustype, new.t_sens, new.t_datevaleur
		FROM mvtlig AS l JOIN mvtmagasin AS m ON (m.no_mvtmagasin = l.no_mvtmagasin) WHERE l.no_mvtlig = new.no_mvtlig;
	IF NOT FOUND THEN
		new.t_typeent = 0;
		new.t_soustype = 0;
		new.t_sens = 0;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
CREATE TRIGGER imvtdet BEFORE INSERT ON mvtdet FOR EACH ROW EXECUTE PROCEDURE imvtdet();
