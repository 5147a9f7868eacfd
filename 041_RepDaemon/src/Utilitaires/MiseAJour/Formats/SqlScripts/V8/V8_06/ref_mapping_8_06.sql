-- Supplier codes mapped to the base's own references: param_referencier_8_06 saves one
-- MetierRefMapping (030 norteRo.Metier.Import) per row of the older ref_* tables right after
-- this script; its clean-up drops ref_mapping (and ref_fournisseur, ref_grille_taille).
-- The mapping screens (024 RefMappage) join the base's table of each kind on r.no_<kind>: a row
-- of that kind holds its link there too (MetierRefMapping.NoLien writes both).
CREATE TABLE IF NOT EXISTS ref_mapping (
	no_ref_mapping BIGINT NOT NULL PRIMARY KEY,
	no_param_referencier BIGINT,
	typemapping INTEGER NOT NULL DEFAULT 0,
	code_mapping VARCHAR(255) NOT NULL DEFAULT '',
	no_lien BIGINT,
	no_categorie1 BIGINT,
	no_categorie2 BIGINT,
	no_categorie3 BIGINT,
	no_categorie4 BIGINT,
	no_niveau1 BIGINT,
	no_niveau2 BIGINT,
	no_niveau3 BIGINT,
	no_niveau4 BIGINT,
	no_collection BIGINT,
	no_magasin BIGINT,
	no_marque BIGINT,
	no_grilletaille BIGINT,
	no_saison BIGINT,
	no_rfs BIGINT,
	no_fournisseur BIGINT,
	no_pays BIGINT,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
