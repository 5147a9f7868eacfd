-- Stock and sales history per model, store and period (Historique_1_12), as 031 TacheHistorique
-- reads and writes it: sold, clearance-sold, delivered and stock quantities, and their values
-- (a row of the models outside the permanent season has no model and no model code).
CREATE TABLE historique (
	no_historique BIGINT NOT NULL PRIMARY KEY,
	no_modele BIGINT,
	no_categorie1 BIGINT,
	no_categorie2 BIGINT,
	no_categorie3 BIGINT,
	no_categorie4 BIGINT,
	no_sous_famille BIGINT,
	no_marque BIGINT,
	no_magasin BIGINT,
	date DATE NOT NULL,
	code_modele VARCHAR(20),
	qt_vte INTEGER NOT NULL DEFAULT 0,
	qt_vts INTEGER NOT NULL DEFAULT 0,
	qt_liv INTEGER NOT NULL DEFAULT 0,
	qt_st INTEGER NOT NULL DEFAULT 0,
	v_pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	v_pv_t NUMERIC(16,4) NOT NULL DEFAULT 0,
	v_pv_r NUMERIC(16,4) NOT NULL DEFAULT 0,
	r_pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	r_pv NUMERIC(16,4) NOT NULL DEFAULT 0,
	s_pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	s_pv NUMERIC(16,4) NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
