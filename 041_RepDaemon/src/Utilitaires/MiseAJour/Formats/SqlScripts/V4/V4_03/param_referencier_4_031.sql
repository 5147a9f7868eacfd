-- The supplier-code mapping of sizes (param_referencier_4_041's clean-up drops ref_taille;
-- CorrectionDelete_5_10 adds its key to param_referencier).
CREATE TABLE ref_taille (no_ref_taille BIGINT NOT NULL PRIMARY KEY, no_param_referencier BIGINT NOT NULL, code_taille CHAR(50) NOT NULL, quarantaine INTEGER NOT NULL DEFAULT 0);
