-- Customer tables read and saved by the RepMetier test (P043_RepMetierTests), with the columns
-- the business classes of 028 (MetierClient) read and write. Loaded after baseSOS.sql.
DROP TABLE IF EXISTS familleclient CASCADE;
CREATE TABLE familleclient (
    no_familleclient BIGINT NOT NULL PRIMARY KEY,
    no_magasin BIGINT,
    code_barre VARCHAR(20),
    n_point NUMERIC(12, 2) NOT NULL DEFAULT 0,
    date_create TIMESTAMP,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS membre CASCADE;
CREATE TABLE membre (
    no_membre BIGINT NOT NULL PRIMARY KEY,
    no_familleclient BIGINT NOT NULL REFERENCES familleclient,
    nom VARCHAR(50),
    prenom VARCHAR(50),
    mail VARCHAR(100) NOT NULL DEFAULT '',
    chef BOOLEAN NOT NULL DEFAULT false,
    sexe SMALLINT NOT NULL DEFAULT 0,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE cachemembre (
    no_cachemembre BIGINT NOT NULL PRIMARY KEY,
    no_membre BIGINT NOT NULL REFERENCES membre,
    prefix VARCHAR(50),
    cle VARCHAR(50)
);
