-- Emergency base: the system tables the service needs to start, in their first form.
-- Later columns and constraints come from the upgrade steps.
-- Numbers (no_*) are given by the replication, so no key has a default.

CREATE TABLE tableversion (
	nomtable VARCHAR(50) NOT NULL UNIQUE,
	version NUMERIC(30,6) NOT NULL
);

CREATE TABLE internaldatas (
	data_name VARCHAR(50) NOT NULL PRIMARY KEY,
	data_value TEXT
);

CREATE TABLE maxtable (
	nomtable VARCHAR(50) NOT NULL PRIMARY KEY,
	max_no_interne BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE mappage (
	nomtable VARCHAR(50) NOT NULL,
	vno_interne BIGINT NOT NULL,
	rno_interne BIGINT NOT NULL,
	PRIMARY KEY (nomtable, vno_interne)
);

CREATE SEQUENCE op_oa_seq;

CREATE TABLE operations (
	op_id BIGINT NOT NULL PRIMARY KEY,
	oa BIGINT DEFAULT nextval('op_oa_seq'),
	priority INTEGER NOT NULL DEFAULT 0,
	typeop INTEGER NOT NULL DEFAULT 0,
	opsize INTEGER NOT NULL DEFAULT 0,
	instruction TEXT,
	erreur TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	p_nur BIGINT,
	no_magasins BIGINT[],
	date_insert TIMESTAMP NOT NULL DEFAULT now()
);

CREATE TABLE pays (
	no_pays BIGINT NOT NULL PRIMARY KEY,
	pays VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE societe (
	no_societe BIGINT NOT NULL PRIMARY KEY,
	no_pays BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	mail1 VARCHAR(255) NOT NULL DEFAULT '',
	web1 VARCHAR(255) NOT NULL DEFAULT '',
	siret VARCHAR(20) NOT NULL DEFAULT '',
	date_exercice DATE NOT NULL DEFAULT CURRENT_DATE,
	ordrecheque VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE magasin (
	no_magasin BIGINT NOT NULL PRIMARY KEY,
	code_magasin INTEGER NOT NULL UNIQUE,
	no_societe BIGINT,
	no_pays BIGINT,
	no_monnaies BIGINT,
	no_double_monnaie BIGINT,
	nom VARCHAR(50) NOT NULL DEFAULT '',
	adresse1 VARCHAR(38) NOT NULL DEFAULT '',
	adresse2 VARCHAR(38) NOT NULL DEFAULT '',
	adresse3 VARCHAR(38) NOT NULL DEFAULT '',
	code_postal VARCHAR(10) NOT NULL DEFAULT '',
	ville VARCHAR(64) NOT NULL DEFAULT '',
	tel1 VARCHAR(20) NOT NULL DEFAULT '',
	tel2 VARCHAR(20) NOT NULL DEFAULT '',
	tel3 VARCHAR(20) NOT NULL DEFAULT '',
	fax VARCHAR(20) NOT NULL DEFAULT '',
	mail1 VARCHAR(255) NOT NULL DEFAULT '',
	web1 VARCHAR(255) NOT NULL DEFAULT '',
	code_depot INTEGER,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE profil (
	no_profil BIGINT NOT NULL PRIMARY KEY,
	utilisateur VARCHAR(50) NOT NULL UNIQUE,
	password VARCHAR(255) NOT NULL DEFAULT '',
	email VARCHAR(255) NOT NULL DEFAULT '',
	rights TEXT NOT NULL DEFAULT '',
	type_prog INTEGER NOT NULL DEFAULT 0,
	startprog VARCHAR(255) NOT NULL DEFAULT '',
	icon TEXT NOT NULL DEFAULT '',
	no_magasin BIGINT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE rep_replicateur (
	no_rep_replicateur BIGINT NOT NULL PRIMARY KEY,
	url VARCHAR(255) NOT NULL DEFAULT '',
	port INTEGER NOT NULL DEFAULT 0,
	no_replicateur_maitre BIGINT,
	no_magasin BIGINT,
	repconf TEXT,
	bddnur BIGINT,
	map_point TEXT,
	map_point_date TIMESTAMP,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE rep_sync (
	no_rep_sync BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT NOT NULL,
	date_request TIMESTAMP NOT NULL DEFAULT now(),
	date_modif TIMESTAMP NOT NULL DEFAULT now(),
	state INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE rep_token (
	no_rep_token BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT,
	type INTEGER NOT NULL DEFAULT 0,
	uid VARCHAR(64) UNIQUE,
	xml_def TEXT
);

CREATE TABLE rep_wanted_token (
	no_rep_wanted_token BIGINT NOT NULL PRIMARY KEY,
	no_rep_replicateur BIGINT,
	no_rep_replicateur_from BIGINT,
	type INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE params_base (
	no_params_base BIGINT NOT NULL PRIMARY KEY,
	params_key VARCHAR(255) NOT NULL UNIQUE,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_profil (
	no_params_profil BIGINT NOT NULL PRIMARY KEY,
	no_profil BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_magasin (
	no_params_magasin BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);

CREATE TABLE params_magasin_profil (
	no_params_magasin_profil BIGINT NOT NULL PRIMARY KEY,
	no_magasin BIGINT NOT NULL,
	no_profil BIGINT NOT NULL,
	params_key VARCHAR(255) NOT NULL,
	params_value TEXT,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
