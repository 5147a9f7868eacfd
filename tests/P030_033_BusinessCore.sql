-- Business tables that the classes the daemon core calls read and write (030 norteRo, 033 norroZo,
-- 063 piu_Ventes), with the columns those classes use; loaded after baseSOS.sql, whose V1 tables
-- of the same names give way to these. Step 9 writes the daemon's own schema scripts from this list.

-- 047 SystemCaches: countries by their ISO 3166 codes.
ALTER TABLE pays ADD COLUMN iso_3166n1 INTEGER NOT NULL DEFAULT 0;
ALTER TABLE pays ADD COLUMN iso_3166a2 VARCHAR(2) NOT NULL DEFAULT '';
ALTER TABLE pays ADD COLUMN iso_3166a3 VARCHAR(3) NOT NULL DEFAULT '';

-- MetierGroupeMagasins: a group of stores and its link rows.
CREATE TABLE groupe_magasins (
    no_groupe_magasins BIGINT NOT NULL PRIMARY KEY,
    libelle VARCHAR(50) NOT NULL DEFAULT '',
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE magasin_groupe (
    no_magasin_groupe BIGINT NOT NULL PRIMARY KEY,
    no_groupe_magasins BIGINT NOT NULL REFERENCES groupe_magasins,
    no_magasin BIGINT NOT NULL REFERENCES magasin
);

-- MetierDefinitions: stored definitions (reports, analysis elements) by UID; creator NULL = shared.
CREATE TABLE definitions (
    no_definitions BIGINT NOT NULL PRIMARY KEY,
    uid VARCHAR(255) NOT NULL UNIQUE,
    category INTEGER NOT NULL DEFAULT 0,
    libelle VARCHAR(255) NOT NULL DEFAULT '',
    path VARCHAR(255) NOT NULL DEFAULT '',
    creator VARCHAR(255),
    def TEXT,
    revision INTEGER NOT NULL DEFAULT 0,
    protected INTEGER NOT NULL DEFAULT 0,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);

-- norroZo.IMail (MetierMsg, UMessage): internal messages, their recipients and attachments.
CREATE TABLE imessage (
    no_imessage BIGINT NOT NULL PRIMARY KEY,
    subject VARCHAR(255) NOT NULL DEFAULT '',
    fromname VARCHAR(255) NOT NULL DEFAULT '',
    toname VARCHAR NOT NULL DEFAULT '',
    dateposted TIMESTAMP,
    priority INTEGER NOT NULL DEFAULT 0,
    havepj BOOLEAN NOT NULL DEFAULT false,
    smallbody TEXT,
    message TEXT
);
CREATE TABLE imessageprofil (
    no_imessageprofil BIGINT NOT NULL PRIMARY KEY,
    no_imessage BIGINT NOT NULL REFERENCES imessage,
    no_profil BIGINT NOT NULL,
    directory VARCHAR(20) NOT NULL DEFAULT 'INBOX',
    shown INTEGER NOT NULL DEFAULT 0,
    date_modified TIMESTAMP
);
CREATE TABLE piece_jointe (
    no_piece_jointe BIGINT NOT NULL PRIMARY KEY,
    name VARCHAR(255) NOT NULL DEFAULT '',
    size BIGINT NOT NULL DEFAULT 0,
    total_block INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE piece_jointe_data (
    no_piece_jointe_data BIGINT NOT NULL PRIMARY KEY,
    no_piece_jointe BIGINT NOT NULL REFERENCES piece_jointe,
    ordre INTEGER NOT NULL DEFAULT 0,
    data TEXT
);
CREATE TABLE piece_jointe_imessage (
    no_piece_jointe_imessage BIGINT NOT NULL PRIMARY KEY,
    no_piece_jointe BIGINT NOT NULL REFERENCES piece_jointe,
    no_imessage BIGINT NOT NULL REFERENCES imessage
);

-- piu_Ventes.MetierDebit: a sale, its article lines and its payments.
DROP TABLE IF EXISTS ligvte CASCADE;
CREATE TABLE ligvte (
    no_ligvte BIGINT NOT NULL PRIMARY KEY,
    no_magasin BIGINT,
    annulation BOOLEAN NOT NULL DEFAULT false,
    modeecole BOOLEAN NOT NULL DEFAULT false,
    no_ligvteann BIGINT,
    infovte TEXT,
    nomlogiciel VARCHAR(128),
    keytlr BIGINT,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS detvte CASCADE;
CREATE TABLE detvte (
    no_detvte BIGINT NOT NULL PRIMARY KEY,
    no_ligvte BIGINT NOT NULL REFERENCES ligvte,
    no_article BIGINT,
    qt_vte INTEGER NOT NULL DEFAULT 0,
    pv NUMERIC(12, 2) NOT NULL DEFAULT 0,
    pvt NUMERIC(12, 2) NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS modreg CASCADE;
CREATE TABLE modreg (
    no_modreg BIGINT NOT NULL PRIMARY KEY,
    no_ligvte BIGINT NOT NULL REFERENCES ligvte,
    type_reg INTEGER NOT NULL DEFAULT 0,
    rg NUMERIC(12, 2) NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);

-- norteRo.Metier.Mouvement.MetierFacture.
CREATE TABLE facture (
    no_facture BIGINT NOT NULL PRIMARY KEY,
    t_annulation BOOLEAN NOT NULL DEFAULT false,
    modeecole BOOLEAN NOT NULL DEFAULT false,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);

-- MetierEntrer.CalculTLRKey: the stock documents numbered by the TLR.
DROP TABLE IF EXISTS entcde CASCADE;
CREATE TABLE entcde (no_entcde BIGINT NOT NULL PRIMARY KEY, keytlr BIGINT);
DROP TABLE IF EXISTS entmvt CASCADE;
CREATE TABLE entmvt (no_entmvt BIGINT NOT NULL PRIMARY KEY, keytlr BIGINT);
CREATE TABLE mvtmagasin (no_mvtmagasin BIGINT NOT NULL PRIMARY KEY, keytlr BIGINT);

-- MetierModele: reference codes of models and criteria, GTIN codes of articles.
DROP TABLE IF EXISTS modele CASCADE;
CREATE TABLE modele (
    no_modele BIGINT NOT NULL PRIMARY KEY,
    code_modele VARCHAR(50) NOT NULL DEFAULT '',
    coderef VARCHAR(50),
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS critmod CASCADE;
CREATE TABLE critmod (
    no_critmod BIGINT NOT NULL PRIMARY KEY,
    no_modele BIGINT NOT NULL REFERENCES modele,
    coderef VARCHAR(50),
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS article CASCADE;
CREATE TABLE article (
    no_article BIGINT NOT NULL PRIMARY KEY,
    no_critmod BIGINT NOT NULL REFERENCES critmod,
    no_libtaille BIGINT NOT NULL,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS code CASCADE;
CREATE TABLE code (
    no_code BIGINT NOT NULL PRIMARY KEY,
    code VARCHAR(50) NOT NULL,
    type INTEGER NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS critcode CASCADE;
CREATE TABLE critcode (
    no_critcode BIGINT NOT NULL PRIMARY KEY,
    no_code BIGINT NOT NULL REFERENCES code,
    no_critmod BIGINT NOT NULL,
    no_libtaille BIGINT NOT NULL
);
