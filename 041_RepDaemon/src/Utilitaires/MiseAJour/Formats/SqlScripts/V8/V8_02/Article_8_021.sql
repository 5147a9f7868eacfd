-- article.t_dateinsert (added by Article_8_021 just before) holds when the article was created:
-- the PrestaShop link reads it. Article_13_01 and getclassification_13_01 recreate the trigger
-- idateinsertarticle on this function later.
CREATE OR REPLACE FUNCTION idateinsertarticle() RETURNS trigger AS $BODY$
BEGIN
	NEW.t_dateinsert = now();
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;

DROP TRIGGER IF EXISTS idateinsertarticle ON article;
CREATE TRIGGER idateinsertarticle BEFORE INSERT ON article FOR EACH ROW EXECUTE PROCEDURE idateinsertarticle();
