-- VAT per rate of each invoice (Facture_5_16's clean-up drops the table; the NF525 steps insert
-- these columns).
CREATE TABLE tvafacture (
	no_tvafacture BIGINT NOT NULL PRIMARY KEY,
	no_facture BIGINT NOT NULL,
	code_ligne INTEGER NOT NULL DEFAULT 0,
	taxe1 NUMERIC(12,6) NOT NULL DEFAULT 1,
	code_tva INTEGER NOT NULL DEFAULT 0,
	pvtht NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvtttc NUMERIC(12,4) NOT NULL DEFAULT 0,
	tva NUMERIC(12,4) NOT NULL DEFAULT 0,
	ecotaxeht NUMERIC(12,4) NOT NULL DEFAULT 0,
	ecotaxettc NUMERIC(12,4) NOT NULL DEFAULT 0,
	remisettc NUMERIC(12,4) NOT NULL DEFAULT 0,
	remiseht NUMERIC(12,4) NOT NULL DEFAULT 0,
	remiseartttc NUMERIC(12,4) NOT NULL DEFAULT 0,
	remiseartht NUMERIC(12,4) NOT NULL DEFAULT 0
);
