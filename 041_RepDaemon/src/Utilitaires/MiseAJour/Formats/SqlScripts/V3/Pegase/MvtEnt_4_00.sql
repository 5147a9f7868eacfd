-- The store movements that replace the transfer tables (MvtEnt_4_00's clean-up drops exactly
-- these tables): a movement header (mvtent), one movement per store (mvtmagasin, with
-- mvtmagasinlien between two of them), its lines per model (mvtlig) and details per article
-- (mvtdet, whose t_ columns copy the movement's type, sub-type, direction and date), the
-- invoices (facture) with their sales (ligvtefacture) and movements (mvtmagasinfacture), and the
-- barcode transfer links (tralienbar). Columns: those MtvMagasin_4_01 inserts and the later steps
-- read; the keys to other tables are added by CorrectionDelete_5_10.
CREATE TABLE mvtent (
	no_mvtent BIGINT NOT NULL PRIMARY KEY,
	no_collection BIGINT,
	no_fournisseur BIGINT,
	no_membre BIGINT,
	no_monnaies BIGINT,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	coef_pa NUMERIC(10,6) NOT NULL DEFAULT 1,
	parite NUMERIC(12,6) NOT NULL DEFAULT 1,
	politiquedesaisie INTEGER NOT NULL DEFAULT 0,
	politiqueprixcession INTEGER NOT NULL DEFAULT 0,
	politiqueprixboutique INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE mvtmagasin (
	no_mvtmagasin BIGINT NOT NULL PRIMARY KEY,
	no_mvtent BIGINT NOT NULL,
	no_collection BIGINT,
	no_magasin BIGINT,
	no_magasinlien BIGINT,
	code_ent BIGINT NOT NULL DEFAULT 0,
	datevaleur DATE,
	datevalidation DATE,
	typeent INTEGER NOT NULL DEFAULT 0,
	soustype INTEGER NOT NULL DEFAULT 0,
	sens INTEGER NOT NULL DEFAULT 0,
	maj INTEGER NOT NULL DEFAULT 0,
	annulation BOOLEAN NOT NULL DEFAULT false,
	action BOOLEAN NOT NULL DEFAULT false,
	tag VARCHAR(50) NOT NULL DEFAULT '',
	anciencode VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE mvtmagasinlien (
	no_mvtmagasinref BIGINT NOT NULL,
	no_mvtmagasinvers BIGINT NOT NULL,
	PRIMARY KEY (no_mvtmagasinref, no_mvtmagasinvers)
);
CREATE TABLE mvtlig (
	no_mvtlig BIGINT NOT NULL PRIMARY KEY,
	no_mvtmagasin BIGINT NOT NULL,
	no_critmod BIGINT,
	code_ligne BIGINT NOT NULL DEFAULT 0,
	ligmulti BIGINT NOT NULL DEFAULT 0,
	maj INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE mvtdet (
	no_mvtdet BIGINT NOT NULL PRIMARY KEY,
	no_mvtlig BIGINT NOT NULL,
	no_article BIGINT,
	pcf NUMERIC(12,4) NOT NULL DEFAULT 0,
	paht NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvht NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvttc NUMERIC(12,4) NOT NULL DEFAULT 0,
	qt_cde INTEGER NOT NULL DEFAULT 0,
	qt_mvt INTEGER NOT NULL DEFAULT 0,
	qt_mvtcde INTEGER NOT NULL DEFAULT 0,
	qt_a INTEGER NOT NULL DEFAULT 0,
	manuel INTEGER NOT NULL DEFAULT 0,
	t_typeent INTEGER NOT NULL DEFAULT 0,
	t_soustype INTEGER NOT NULL DEFAULT 0,
	t_sens INTEGER NOT NULL DEFAULT 0,
	t_datevaleur DATE,
	t_taxe1 NUMERIC(12,6) NOT NULL DEFAULT 1
);
CREATE TABLE facture (
	no_facture BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	no_magasine BIGINT,
	no_societe BIGINT,
	no_societee BIGINT,
	no_membre BIGINT,
	no_familleclient BIGINT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE ligvtefacture (
	no_ligvtefacture BIGINT NOT NULL PRIMARY KEY,
	no_facture BIGINT NOT NULL,
	no_ligvte BIGINT NOT NULL,
	no_magasin BIGINT
);
CREATE TABLE mvtmagasinfacture (
	no_mvtmagasinfacture BIGINT NOT NULL PRIMARY KEY,
	no_facture BIGINT NOT NULL,
	no_mvtmagasin BIGINT NOT NULL,
	no_magasin BIGINT
);
-- The barcode transfer headers the step then gives a sub-type (its clean-up renames their old
-- flag to soustype): made here when the base has none.
CREATE TABLE IF NOT EXISTS enttrabar (
	no_enttrabar BIGINT NOT NULL PRIMARY KEY,
	no_collection BIGINT,
	soustype INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE tralienbar (
	no_mvtmagasin BIGINT NOT NULL,
	no_enttrabar BIGINT NOT NULL,
	PRIMARY KEY (no_mvtmagasin, no_enttrabar)
);
