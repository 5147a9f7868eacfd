-- Quantity reserved by customer orders kept on the article (Reservation_2_00002 has just
-- computed it): each order detail counts its ordered quantity less the shipped and the
-- cancelled ones.
CREATE OR REPLACE FUNCTION isidetcdecli() RETURNS trigger AS $BODY$
BEGIN
	IF tg_op = 'INSERT' OR tg_op = 'UPDATE' THEN
		UPDATE article SET qrev = qrev + (new.qte_cde - new.qte_exp - new.qte_annul) WHERE no_article = new.no_article;
	END IF;
	IF tg_op = 'UPDATE' OR tg_op = 'DELETE' THEN
		UPDATE article SET qrev = qrev - (old.qte_cde - old.qte_exp - old.qte_annul) WHERE no_article = old.no_article;
	END IF;
	IF tg_op = 'DELETE' THEN
		RETURN old;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER isidetcdecli AFTER INSERT OR UPDATE OR DELETE ON si_detcdecli FOR EACH ROW EXECUTE PROCEDURE isidetcdecli();
