-- Supplier codes mapped to the base's own references: param_referencier_8_06 saves one
-- MetierRefMapping (030 norteRo.Metier.Import) per row of the older ref_* tables right after
-- this script; its clean-up drops ref_mapping (and ref_fournisseur, ref_grille_taille).
-- The mapping screens (024 RefMappage) join the base's table of each kind on r.no_<kind>: the
-- link of a row of that kind (typemapping, MetierRefMapping.TypeRefMapping's number).
CREATE TABLE IF NOT EXISTS ref_mapping (
	no_ref_mapping BIGINT NOT NULL PRIMARY KEY,
	no_param_referencier BIGINT,
	typemapping INTEGER NOT NULL DEFAULT 0,
	code_mapping VARCHAR(255) NOT NULL DEFAULT '',
	no_lien BIGINT,
	no_categorie1 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 0 THEN no_lien END) STORED,
	no_categorie2 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 1 THEN no_lien END) STORED,
	no_categorie3 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 2 THEN no_lien END) STORED,
	no_categorie4 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 3 THEN no_lien END) STORED,
	no_niveau1 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 4 THEN no_lien END) STORED,
	no_niveau2 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 5 THEN no_lien END) STORED,
	no_niveau3 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 6 THEN no_lien END) STORED,
	no_niveau4 BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 7 THEN no_lien END) STORED,
	no_collection BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 8 THEN no_lien END) STORED,
	no_magasin BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 9 THEN no_lien END) STORED,
	no_marque BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 10 THEN no_lien END) STORED,
	no_grilletaille BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 11 THEN no_lien END) STORED,
	no_saison BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 12 THEN no_lien END) STORED,
	no_rfs BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 13 THEN no_lien END) STORED,
	no_fournisseur BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 14 THEN no_lien END) STORED,
	no_pays BIGINT GENERATED ALWAYS AS (CASE WHEN typemapping = 15 THEN no_lien END) STORED,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
