-- Supplier codes mapped to the base's own references: param_referencier_8_06 saves one
-- MetierRefMapping (030 norteRo.Metier.Import) per row of the older ref_* tables right after
-- this script; its clean-up drops ref_mapping (and ref_fournisseur, ref_grille_taille).
CREATE TABLE IF NOT EXISTS ref_mapping (
	no_ref_mapping BIGINT NOT NULL PRIMARY KEY,
	no_param_referencier BIGINT,
	typemapping INTEGER NOT NULL DEFAULT 0,
	code_mapping VARCHAR(255) NOT NULL DEFAULT '',
	no_lien BIGINT,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
