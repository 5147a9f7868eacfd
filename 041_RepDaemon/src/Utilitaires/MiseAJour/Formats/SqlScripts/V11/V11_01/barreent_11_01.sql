-- Scan batches: barent_11_01's clean-up drops barrelien, barrecode and barreent; later steps add
-- barreent's columns and barreent_15_00 indexes barrelien on no_barreent, no_entcde and
-- no_mvtmagasin. Nothing shows the columns of barrecode, and nothing reads it.
CREATE TABLE IF NOT EXISTS barreent (
	no_barreent BIGINT NOT NULL PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS barrelien (
	no_barrelien BIGINT NOT NULL PRIMARY KEY,
	no_barreent BIGINT,
	no_entcde BIGINT,
	no_mvtmagasin BIGINT
);
