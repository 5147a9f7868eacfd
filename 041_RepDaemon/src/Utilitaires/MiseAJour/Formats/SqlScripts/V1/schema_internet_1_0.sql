-- Web shop (SiteInternet_1_0): sites with their store, templates, models and brands shown
-- (with the name, texts and photos the site gives them), customer orders (header, lines by
-- model, details by size with the quantities ordered, shipped and cancelled), their delivery
-- addresses and their parcels.
CREATE TABLE si_template (
	no_si_template BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE si_site (
	no_si_site BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	no_si_template BIGINT,
	no_typecarte BIGINT,
	caisse INTEGER NOT NULL DEFAULT 0,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE si_modele (
	no_si_modele BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT NOT NULL,
	no_modele BIGINT NOT NULL,
	libelle VARCHAR(255),
	description TEXT,
	summary TEXT
);

CREATE TABLE si_marque (
	no_si_marque BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT,
	no_marque BIGINT,
	no_sequencephoto BIGINT,
	libelle VARCHAR(255),
	description VARCHAR(255)
);

CREATE TABLE si_entcdecli (
	no_si_entcdecli BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT NOT NULL,
	no_membre BIGINT,
	date_cde DATE NOT NULL DEFAULT CURRENT_DATE,
	etat INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE si_entcde_adr_liv (
	no_si_entcde_adr_liv BIGINT NOT NULL PRIMARY KEY,
	no_adresses BIGINT
);

CREATE TABLE si_ligcdecli (
	no_si_ligcdecli BIGINT NOT NULL PRIMARY KEY,
	no_si_entcdecli BIGINT NOT NULL,
	no_critmod BIGINT
);

CREATE TABLE si_detcdecli (
	no_si_detcdecli BIGINT NOT NULL PRIMARY KEY,
	no_si_ligcdecli BIGINT NOT NULL,
	no_libtaille BIGINT,
	qte_cde tqte NOT NULL DEFAULT 0,
	qte_exp tqte NOT NULL DEFAULT 0,
	qte_annul tqte NOT NULL DEFAULT 0,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pa_hc NUMERIC(16,4) NOT NULL DEFAULT 0
);

CREATE TABLE si_colis (
	no_si_colis BIGINT NOT NULL PRIMARY KEY,
	no_si_entcdecli BIGINT
);

-- Shipping costs and payments of an order, which later versions replace.
CREATE TABLE si_det_fports (no_si_det_fports BIGINT NOT NULL PRIMARY KEY);
CREATE TABLE si_reglement (no_si_reglement BIGINT NOT NULL PRIMARY KEY, no_si_entcdecli BIGINT);
