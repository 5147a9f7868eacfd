-- Revisions of stores and companies (rev_entite_5_16's clean-up drops the table; the step inserts
-- the invoices' sellers with these columns and adds the legal ones itself; the revision API and
-- NF525_6_03 read them by no_magasin / no_societe).
CREATE TABLE rev_entite (
	no_rev_entite BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT,
	no_societe BIGINT,
	nom VARCHAR(130) NOT NULL DEFAULT '',
	raisonsociale VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	pays VARCHAR(50) NOT NULL DEFAULT '',
	symbole CHAR(3) NOT NULL DEFAULT '',
	date_modif TIMESTAMP,
	md5 VARCHAR(32) NOT NULL DEFAULT ''
);
