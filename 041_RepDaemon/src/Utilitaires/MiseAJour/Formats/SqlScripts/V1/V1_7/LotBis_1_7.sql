-- Lot plans (LotBis_1_7): a lot belongs to a plan, which applies to stores, as lot_7_04 joins
-- lot.no_lotplan to lotplanmagasin.
CREATE TABLE lotplan (
	no_lotplan BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	date_debut DATE,
	date_fin DATE,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE lotplanmagasin (
	no_lotplan BIGINT NOT NULL REFERENCES lotplan (no_lotplan) ON UPDATE CASCADE ON DELETE CASCADE,
	no_magasin BIGINT NOT NULL
);

ALTER TABLE lot ADD COLUMN no_lotplan BIGINT REFERENCES lotplan (no_lotplan) ON UPDATE CASCADE ON DELETE CASCADE;
