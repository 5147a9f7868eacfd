-- Run again by each mvtdet step from 4.04 on; mtvdet_4_04 creates the trigger pmvtmagasinapres
-- on mvtmagasin right after it with a plain statement, so the script defines pmvtmagasinapres().
-- Its work, as V_Print_13_03 later writes it again: a movement's new state (maj) reaches its lines
-- and the t_maj copy of its details, a new value date the t_datevaleur copy.
CREATE OR REPLACE FUNCTION pmvtmagasinapres() RETURNS trigger AS $BODY$
BEGIN
	IF TG_OP = 'UPDATE' THEN
		IF new.maj <> old.maj THEN
			UPDATE mvtdet SET t_maj = new.maj WHERE no_mvtlig IN (SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = new.no_mvtmagasin);
			UPDATE mvtlig SET maj = new.maj WHERE no_mvtmagasin = new.no_mvtmagasin;
		END IF;
		IF new.datevaleur <> old.datevaleur THEN
			UPDATE mvtdet SET t_datevaleur = new.datevaleur WHERE no_mvtlig IN (SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = new.no_mvtmagasin);
		END IF;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;
