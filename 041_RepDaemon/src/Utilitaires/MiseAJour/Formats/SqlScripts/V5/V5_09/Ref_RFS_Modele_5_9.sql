-- The product-family codes of each model (CorrectionDelete_5_10 adds the keys to modele and
-- ref_sous_famille).
CREATE TABLE ref_rfs_modele (no_modele BIGINT NOT NULL, no_ref_sous_famille BIGINT NOT NULL, PRIMARY KEY (no_modele, no_ref_sous_famille));
