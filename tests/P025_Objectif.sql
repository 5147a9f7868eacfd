-- Sales target tables (objectif per store, objectifs_vendeur per salesperson) with the columns
-- 025 Objectif and 041 Companion read and write; loaded after baseSOS.sql by P025_ObjectifTests.
DROP TABLE IF EXISTS objectif CASCADE;
CREATE TABLE objectif (
    no_objectif BIGINT NOT NULL PRIMARY KEY,
    no_magasin BIGINT NOT NULL,
    date_vte DATE NOT NULL,
    ca_prev NUMERIC(12, 2) NOT NULL DEFAULT 0,
    quarantaine INTEGER NOT NULL DEFAULT 0,
    t_lastmodif TIMESTAMP NOT NULL DEFAULT now()
);
CREATE TABLE objectifs_vendeur (
    no_objectifs_vendeur BIGINT NOT NULL PRIMARY KEY,
    no_vendeur BIGINT NOT NULL,
    date_vte DATE NOT NULL,
    ca_prev NUMERIC(12, 2) NOT NULL DEFAULT 0,
    quarantaine INTEGER NOT NULL DEFAULT 0
);
