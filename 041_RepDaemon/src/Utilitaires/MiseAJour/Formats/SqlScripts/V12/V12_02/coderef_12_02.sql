-- The reference code of a variant, from the integer codes of its model and of the variant
-- (modele.coderef, critmod.coderef, added by modele_7_01): the browse columns, the web catalogue
-- and the label printing call coderef(m.coderef, c.coderef), and the LorroTec API takes
-- coderefint(m.coderef, c.coderef)::BIGINT as the SKU. Either code missing gives NULL.
CREATE OR REPLACE FUNCTION coderef(integer, integer) RETURNS character varying AS $BODY$
	SELECT $1::text || $2::text
$BODY$ LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE FUNCTION coderefint(integer, integer) RETURNS bigint AS $BODY$
	SELECT ($1::text || $2::text)::bigint
$BODY$ LANGUAGE sql IMMUTABLE;
