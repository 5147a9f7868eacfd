-- Lots of articles sold together (Lot_1_7): the lot of a model, its prices per article and
-- tariff, and its components by model and size, as lot_7_04 and LotPrix_3_03 find them.
CREATE TABLE lot (
	no_lot BIGINT NOT NULL PRIMARY KEY,
	no_critmod BIGINT,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE lotprix (
	no_lotprix BIGINT NOT NULL PRIMARY KEY,
	no_lot BIGINT REFERENCES lot (no_lot) ON UPDATE CASCADE ON DELETE CASCADE,
	no_article BIGINT,
	no_tarification BIGINT,
	prix NUMERIC(16,4) NOT NULL DEFAULT 0
);

CREATE TABLE lotcomposant (
	no_lotcomposant BIGINT NOT NULL PRIMARY KEY,
	no_lotprix BIGINT REFERENCES lotprix (no_lotprix) ON UPDATE CASCADE ON DELETE CASCADE,
	no_critmod BIGINT,
	no_libtaille BIGINT,
	qte INTEGER NOT NULL DEFAULT 1
);
