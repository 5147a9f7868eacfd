-- What the business classes read that the upgrade steps do not make, made after the boot and only when
-- missing: extensions and functions, customer fields, web-site tables.
CREATE EXTENSION IF NOT EXISTS fuzzystrmatch;
CREATE TABLE IF NOT EXISTS si_magasin (no_si_magasin BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_magasin BIGINT NOT NULL,
	no_sequencephoto BIGINT, description TEXT, libelle VARCHAR(255));
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS code_barre VARCHAR(50), ADD COLUMN IF NOT EXISTS n_point INTEGER;
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');
ALTER TABLE critcode DROP COLUMN IF EXISTS code;
-- Rows of a customer that a merge moves to the kept one.
CREATE TABLE IF NOT EXISTS si_entcde_adr_liv (no_si_entcde_adr_liv BIGINT NOT NULL PRIMARY KEY, no_adresses BIGINT);
-- A card is given its dates when made (the merge reads date_emit and date_passage as set).
ALTER TABLE carte ALTER COLUMN date_emit SET DEFAULT CURRENT_DATE, ALTER COLUMN date_passage SET DEFAULT CURRENT_DATE;
-- The shop link (LinkApi): the web site (store, card type, till, settings, sync checkpoint), what each
-- catalogue element is called and shown as on it (si_*), and the catalogue columns it sends.
ALTER TABLE si_critmod ADD COLUMN IF NOT EXISTS flags INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS new_until DATE, ADD COLUMN IF NOT EXISTS date_first_publish DATE;
ALTER TABLE si_modele ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS description TEXT, ADD COLUMN IF NOT EXISTS summary TEXT;
CREATE TABLE IF NOT EXISTS si_categorie1 (no_si_categorie1 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT, no_categorie1 BIGINT);
CREATE TABLE IF NOT EXISTS si_categorie2 (no_si_categorie2 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT, no_categorie2 BIGINT);
CREATE TABLE IF NOT EXISTS si_categorie3 (no_si_categorie3 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT, no_categorie3 BIGINT);
CREATE TABLE IF NOT EXISTS si_categorie4 (no_si_categorie4 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT, no_categorie4 BIGINT);
ALTER TABLE si_marque ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS no_sequencephoto BIGINT;
ALTER TABLE si_categorie1 ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS description TEXT, ADD COLUMN IF NOT EXISTS summary TEXT, ADD COLUMN IF NOT EXISTS no_sequencephoto BIGINT, ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT now();
ALTER TABLE si_categorie2 ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS description TEXT, ADD COLUMN IF NOT EXISTS summary TEXT, ADD COLUMN IF NOT EXISTS no_sequencephoto BIGINT, ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT now();
ALTER TABLE si_categorie3 ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS description TEXT, ADD COLUMN IF NOT EXISTS summary TEXT, ADD COLUMN IF NOT EXISTS no_sequencephoto BIGINT, ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT now();
ALTER TABLE si_categorie4 ADD COLUMN IF NOT EXISTS libelle VARCHAR(255), ADD COLUMN IF NOT EXISTS description TEXT, ADD COLUMN IF NOT EXISTS summary TEXT, ADD COLUMN IF NOT EXISTS no_sequencephoto BIGINT, ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT now();
ALTER TABLE modele ADD COLUMN IF NOT EXISTS flag INTEGER NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS si_theme (no_si_theme BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT, no_theme BIGINT, libelle VARCHAR(255));
