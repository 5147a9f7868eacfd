-- The tills registered per store (the register command writes no_magasin, caisse, machash;
-- EntVte_5_14 adds datetiroir and tiroir just before): made here when the base has none.
CREATE TABLE IF NOT EXISTS caisses_log (
	no_caisses_log BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	caisse INTEGER NOT NULL DEFAULT 0,
	machash VARCHAR(255) NOT NULL DEFAULT '',
	datetiroir DATE,
	tiroir INTEGER
);
