-- Accounting accounts (Cpt_Compte_1_12): an account number per company, with an optional link
-- to a store, customer family, payment kind, customer, tax group or supplier, a link kind and a
-- direction, as the unique indexes of Cpt_Compte_2_05 and Cpt_Compte_13_04 key them.
CREATE TABLE cpt_compte (
	no_cpt_compte BIGINT NOT NULL PRIMARY KEY,
	no_societe BIGINT,
	no_magasin BIGINT,
	no_familleclient BIGINT,
	no_reglement BIGINT,
	no_membre BIGINT,
	no_groupe_taxe BIGINT,
	no_fournisseur BIGINT,
	lien INTEGER NOT NULL DEFAULT 0,
	sens INTEGER NOT NULL DEFAULT 0,
	compte VARCHAR(20) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Accounting account of a sub-family, per company or store (rfs_8_02 later links it to a
-- classification).
CREATE TABLE cpt_liencomptarfs (
	no_cpt_liencomptarfs BIGINT NOT NULL PRIMARY KEY,
	no_cpt_compte BIGINT REFERENCES cpt_compte (no_cpt_compte) ON UPDATE CASCADE ON DELETE CASCADE,
	no_sous_famille BIGINT,
	no_societe BIGINT,
	no_magasin BIGINT
);
