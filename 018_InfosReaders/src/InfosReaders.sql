-- Tables the InfosReaders read besides the system tables of baseSOS.sql (societe, magasin,
-- pays, monnaies, code, vendeur), in their first form, where the upgrade scripts have not made them.

CREATE TABLE IF NOT EXISTS banque (
	no_banque BIGINT NOT NULL PRIMARY KEY,
	no_pays BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS comptebanque (
	no_comptebanque BIGINT NOT NULL PRIMARY KEY,
	no_banque BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	domiciliation VARCHAR(50) NOT NULL DEFAULT '',
	codebanque VARCHAR(5) NOT NULL DEFAULT '',
	codeguichet VARCHAR(5) NOT NULL DEFAULT '',
	numerocompte VARCHAR(11) NOT NULL DEFAULT '',
	clerib VARCHAR(2) NOT NULL DEFAULT '',
	typebanque INTEGER NOT NULL DEFAULT 0,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS entremisebanque (
	no_entremisebanque BIGINT NOT NULL PRIMARY KEY,
	no_comptebanque BIGINT,
	date DATE NOT NULL DEFAULT CURRENT_DATE,
	code_remise VARCHAR(20) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
