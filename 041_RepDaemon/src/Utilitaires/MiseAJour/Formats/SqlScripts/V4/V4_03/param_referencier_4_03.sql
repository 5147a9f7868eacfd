-- The supplier-code mapping of the four product levels, as the other ref_ tables made by
-- param_referencier_1_2 (its clean-up drops ref_niveau1 to ref_niveau4; CorrectionDelete_5_10
-- adds their keys to niveauN and param_referencier).
CREATE TABLE ref_niveau1 (no_ref_niveau1 BIGINT NOT NULL PRIMARY KEY, no_param_referencier BIGINT NOT NULL, code_niveau1 CHAR(50) NOT NULL, no_niveau1 BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ref_niveau2 (no_ref_niveau2 BIGINT NOT NULL PRIMARY KEY, no_param_referencier BIGINT NOT NULL, code_niveau2 CHAR(50) NOT NULL, no_niveau2 BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ref_niveau3 (no_ref_niveau3 BIGINT NOT NULL PRIMARY KEY, no_param_referencier BIGINT NOT NULL, code_niveau3 CHAR(50) NOT NULL, no_niveau3 BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ref_niveau4 (no_ref_niveau4 BIGINT NOT NULL PRIMARY KEY, no_param_referencier BIGINT NOT NULL, code_niveau4 CHAR(50) NOT NULL, no_niveau4 BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
-- The setting whose code mappings serve this one (MetierReferencier.NoMappageReferencier, chosen
-- on the settings screen); null: its own.
ALTER TABLE param_referencier ADD COLUMN no_mappage_referencier BIGINT;
