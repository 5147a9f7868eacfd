-- Sale total kept on its header (Entvte_1_4): each detail adds its amount less its discount to
-- entvte.ca_reel, which the step has just recomputed from the details.
CREATE OR REPLACE FUNCTION idetvte() RETURNS trigger AS $BODY$
BEGIN
	IF tg_op = 'INSERT' THEN
		UPDATE entvte SET ca_reel = ca_reel + (new.pvt - new.remise) WHERE no_entvte = (SELECT l.no_entvte FROM ligvte AS l WHERE l.no_ligvte = new.no_ligvte);
	ELSEIF tg_op = 'UPDATE' THEN
		UPDATE entvte SET ca_reel = ca_reel + (new.pvt - new.remise) - (old.pvt - old.remise) WHERE no_entvte = (SELECT l.no_entvte FROM ligvte AS l WHERE l.no_ligvte = new.no_ligvte);
	ELSEIF tg_op = 'DELETE' THEN
		UPDATE entvte SET ca_reel = ca_reel - (old.pvt - old.remise) WHERE no_entvte = (SELECT l.no_entvte FROM ligvte AS l WHERE l.no_ligvte = old.no_ligvte);
		RETURN old;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER idetvte AFTER INSERT OR UPDATE OR DELETE ON detvte FOR EACH ROW EXECUTE PROCEDURE idetvte();
