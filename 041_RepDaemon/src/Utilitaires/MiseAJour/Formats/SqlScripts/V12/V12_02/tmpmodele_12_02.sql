-- Models being imported: tmpmodele_12_02's clean-up drops tmpmodele, tableprepare and
-- tablepreparecritmod; tmpmodele_13_02 indexes tmpmodele on no_classification and
-- no_fournisseur and links tablepreparecritmod.no_tableprepare to tableprepare; tmpmodele2_13_03
-- turns modele into jsonb; the photo sequences update the model of a variant (no_critmod,
-- quarantaine) with jsonb_set.
CREATE TABLE IF NOT EXISTS tmpmodele (
	no_tmpmodele BIGINT NOT NULL PRIMARY KEY,
	no_critmod BIGINT,
	no_classification BIGINT,
	no_fournisseur BIGINT,
	modele JSON,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tableprepare (
	no_tableprepare BIGINT NOT NULL PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS tablepreparecritmod (
	no_tablepreparecritmod BIGINT NOT NULL PRIMARY KEY,
	no_tableprepare BIGINT
);
