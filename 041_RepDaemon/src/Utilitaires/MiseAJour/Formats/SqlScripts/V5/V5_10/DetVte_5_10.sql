-- Product names of sale details: the table is nomproduit until EntVte_5_14 renames it
-- libelleproduit (CorrectionDelete_5_10 gives nomproduit its key no_libelleproduit and adds
-- detvte.no_libelleproduit's key).
CREATE TABLE nomproduit (no_libelleproduit BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(255) NOT NULL DEFAULT '');
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_libelleproduit BIGINT;
