-- unaccent_8_01 and re_client_12_02 run this script, then strip the accents of re_client.champ
-- with unaccent(). The customer duplicate search (028) calls polaris_unaccent() and levenshtein().
-- unaccent_8_01 first tries to make the extensions as the server's superuser; where that could
-- not be done they are made here (both are trusted extensions).
CREATE EXTENSION IF NOT EXISTS unaccent;
CREATE EXTENSION IF NOT EXISTS fuzzystrmatch;

CREATE OR REPLACE FUNCTION polaris_unaccent(text) RETURNS text AS $BODY$
	SELECT unaccent($1)
$BODY$ LANGUAGE sql STABLE;
