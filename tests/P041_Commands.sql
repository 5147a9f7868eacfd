-- What the service's commands read beyond the base that baseSOS.sql makes: first the columns and
-- tables later upgrade steps add, made only when missing (run before the boot too when the build
-- holds no upgrade step, since the boot reads some of them), then, once the boot is done, the
-- tests' own rows.
ALTER TABLE profil
	ADD COLUMN IF NOT EXISTS work VARCHAR(1) NOT NULL DEFAULT '1',
	ADD COLUMN IF NOT EXISTS workhourstart TIME NOT NULL DEFAULT '00:00:00',
	ADD COLUMN IF NOT EXISTS workhourend TIME NOT NULL DEFAULT '23:59:59',
	ADD COLUMN IF NOT EXISTS workstrdays VARCHAR(20) NOT NULL DEFAULT ',0,1,2,3,4,5,6,',
	ADD COLUMN IF NOT EXISTS workstrmonths VARCHAR(40) NOT NULL DEFAULT ',1,2,3,4,5,6,7,8,9,10,11,12,',
	ADD COLUMN IF NOT EXISTS outside_allowed BOOLEAN NOT NULL DEFAULT false,
	ADD COLUMN IF NOT EXISTS sqlpoint TEXT NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS datafilters TEXT NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS tel VARCHAR(20) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS poste VARCHAR(20) NOT NULL DEFAULT '';

ALTER TABLE rep_replicateur
	ADD COLUMN IF NOT EXISTS action INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS map_point_date TIMESTAMP NOT NULL DEFAULT '2000-01-01 00:00:00',
	ADD COLUMN IF NOT EXISTS synchro_a_faire TIMESTAMP,
	ADD COLUMN IF NOT EXISTS pem_certificate TEXT NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS no_groupe_magasins BIGINT,
	ADD COLUMN IF NOT EXISTS no_groupe_magasins_cli BIGINT;

-- Stored report definitions, which the boot brings up to date.
CREATE TABLE IF NOT EXISTS definitions (no_definitions BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE definitions ADD COLUMN IF NOT EXISTS uid VARCHAR(255) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS category INTEGER NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS libelle VARCHAR(255) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS path VARCHAR(255) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS creator VARCHAR(255),
	ADD COLUMN IF NOT EXISTS no_profil BIGINT, ADD COLUMN IF NOT EXISTS def TEXT,
	ADD COLUMN IF NOT EXISTS revision INTEGER NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS flag INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS quarantaine SMALLINT NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS selector VARCHAR(255) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS protected INTEGER NOT NULL DEFAULT 0;

-- Store groups, which filter what a child service is sent.
CREATE TABLE IF NOT EXISTS magasin_groupe (no_magasin_groupe BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE magasin_groupe ADD COLUMN IF NOT EXISTS no_groupe_magasins BIGINT, ADD COLUMN IF NOT EXISTS no_magasin BIGINT;

CREATE TABLE IF NOT EXISTS caisses_log (no_caisses_log BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE caisses_log ADD COLUMN IF NOT EXISTS no_magasin BIGINT, ADD COLUMN IF NOT EXISTS caisse INTEGER,
	ADD COLUMN IF NOT EXISTS machash VARCHAR(255) NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS internalqueuedworks (no_internalqueuedworks BIGSERIAL NOT NULL PRIMARY KEY);
ALTER TABLE internalqueuedworks ADD COLUMN IF NOT EXISTS title VARCHAR, ADD COLUMN IF NOT EXISTS created TIMESTAMP,
	ADD COLUMN IF NOT EXISTS started TIMESTAMP, ADD COLUMN IF NOT EXISTS job TEXT,
	ADD COLUMN IF NOT EXISTS error_dump TEXT NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS state INT NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS execution_date TIMESTAMP, ADD COLUMN IF NOT EXISTS last_execution TIMESTAMP;

CREATE TABLE IF NOT EXISTS groupe_profils (no_groupe_profils BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE groupe_profils ADD COLUMN IF NOT EXISTS groupname VARCHAR(50) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS rights TEXT NOT NULL DEFAULT '';

-- Training-mode sales and invoices, which leaving the school mode cancels.
CREATE TABLE IF NOT EXISTS ligvte (no_ligvte BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS annulation BOOLEAN NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS modeecole BOOLEAN NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS facture (no_facture BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE facture ADD COLUMN IF NOT EXISTS t_annulation BOOLEAN NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS modeecole BOOLEAN NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS ligvtefacture (no_facture BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS mvtmagasinfacture (no_facture BIGINT NOT NULL);

-- Messages and print preparations, which a backup purges first.
CREATE TABLE IF NOT EXISTS imessageprofil (no_imessageprofil BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE imessageprofil ADD COLUMN IF NOT EXISTS directory VARCHAR(20) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS date_modified TIMESTAMP NOT NULL DEFAULT now();
CREATE TABLE IF NOT EXISTS prepaimpression (no_prepaimpression BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE prepaimpression ADD COLUMN IF NOT EXISTS dateimpression TIMESTAMP,
	ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT now();

-- Sales days, their closing and grand totals, and the tax lines of the sales.
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS cloture BOOLEAN NOT NULL DEFAULT false,
	ADD COLUMN IF NOT EXISTS heurecloture TIMESTAMP, ADD COLUMN IF NOT EXISTS gt NUMERIC(14,4),
	ADD COLUMN IF NOT EXISTS gtp NUMERIC(16,4), ADD COLUMN IF NOT EXISTS signature VARCHAR,
	ADD COLUMN IF NOT EXISTS montantpartaux VARCHAR;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pvtttc NUMERIC(16,4) NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS tvavte (no_tvavte BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS no_ligvte BIGINT, ADD COLUMN IF NOT EXISTS taxe1 NUMERIC(16,4) NOT NULL DEFAULT 1,
	ADD COLUMN IF NOT EXISTS pvtttc NUMERIC(16,4) NOT NULL DEFAULT 0;

-- @@
-- The tests' own rows, once the boot is done: a table for the writes, and till 2 of store 1
-- closed on 29 Feb (perpetual total 100), open on 1 Mar with a sale of 30 (two lines, rates 1.2
-- and 1.055) and a training-mode sale of 5, its turnover not counted yet.
CREATE TABLE essai (
	no_essai BIGINT NOT NULL PRIMARY KEY,
	code VARCHAR(20) NOT NULL UNIQUE,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	qte INTEGER NOT NULL DEFAULT 0
);

INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse, cloture, gtp) VALUES (700, 1, '2024-02-29', 2, true, 100);
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES (701, 1, '2024-03-01', 2);
INSERT INTO ligvte (no_ligvte, no_entvte, pvtttc, modeecole) VALUES (710, 701, 30, false), (711, 701, 5, true);
INSERT INTO detvte (no_detvte, no_ligvte, pvt, remise) VALUES (720, 710, 22, 2), (721, 710, 10, 0), (722, 711, 5, 0);
INSERT INTO tvavte (no_tvavte, no_ligvte, taxe1, pvtttc) VALUES (730, 710, 1.2, 20), (731, 710, 1.055, 10), (732, 711, 1.2, 5);
UPDATE entvte SET ca_reel = 0;
