-- VAT per rate of each sale, and the product names of sale details: Modele_5_16's clean-up drops
-- tvavte, libelleproduit and detvte.no_libelleproduit; the step then adds libelleproduit's unite
-- and tailleenvente and its unique index (NF525_5_16 inserts these columns).
CREATE TABLE tvavte (
	no_tvavte BIGINT NOT NULL PRIMARY KEY,
	no_ligvte BIGINT NOT NULL,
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
CREATE TABLE IF NOT EXISTS libelleproduit (no_libelleproduit BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(255) NOT NULL DEFAULT '');
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_libelleproduit BIGINT;
