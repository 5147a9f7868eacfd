-- People-counter counts (CompterPassage_1_11), one row per store, machine, sensor and time, as
-- 029 ACompterFichier saves them (tagmeta and t_lastmaj come with the 8.x steps).
CREATE TABLE compterpassage (
	no_compterpassage BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT NOT NULL REFERENCES magasin (no_magasin) ON UPDATE CASCADE ON DELETE CASCADE,
	idmachine INTEGER NOT NULL,
	idcapteur INTEGER NOT NULL,
	heure TIMESTAMP NOT NULL,
	date DATE NOT NULL,
	passage INTEGER NOT NULL DEFAULT 0,
	sens SMALLINT NOT NULL DEFAULT 0
);
