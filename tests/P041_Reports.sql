-- Tables the report task (MReport) and the last-chance export write into, beyond baseSOS.sql:
-- stored definitions (MetierDefinitions) and internal messages with their attachments (UMessage).
-- Loaded after baseSOS.sql; made only where the base lacks them.
CREATE TABLE IF NOT EXISTS definitions (
    no_definitions BIGINT NOT NULL PRIMARY KEY,
    uid VARCHAR(255) NOT NULL UNIQUE,
    libelle VARCHAR(255) NOT NULL DEFAULT '',
    def TEXT,
    revision INTEGER NOT NULL DEFAULT 0,
    protected INTEGER NOT NULL DEFAULT 0,
    flag INTEGER NOT NULL DEFAULT 0,
    quarantaine SMALLINT NOT NULL DEFAULT 0
);
ALTER TABLE definitions ADD COLUMN IF NOT EXISTS category INTEGER NOT NULL DEFAULT 0;
ALTER TABLE definitions ADD COLUMN IF NOT EXISTS creator VARCHAR(255);
ALTER TABLE definitions ADD COLUMN IF NOT EXISTS path VARCHAR(255) NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS imessage (no_imessage BIGINT NOT NULL PRIMARY KEY, subject VARCHAR(255) NOT NULL DEFAULT '', fromname VARCHAR(255) NOT NULL DEFAULT '', toname TEXT NOT NULL DEFAULT '', dateposted TIMESTAMP, priority INTEGER NOT NULL DEFAULT 0, havepj BOOLEAN NOT NULL DEFAULT false, smallbody TEXT NOT NULL DEFAULT '', message TEXT NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS imessageprofil (no_imessageprofil BIGINT NOT NULL PRIMARY KEY, no_imessage BIGINT NOT NULL, no_profil BIGINT NOT NULL, directory VARCHAR(20) NOT NULL DEFAULT '', shown INTEGER NOT NULL DEFAULT 0, date_modified TIMESTAMP NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS piece_jointe (no_piece_jointe BIGINT NOT NULL PRIMARY KEY, name VARCHAR(255) NOT NULL DEFAULT '', size BIGINT NOT NULL DEFAULT 0, total_block INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS piece_jointe_data (no_piece_jointe_data BIGINT NOT NULL PRIMARY KEY, no_piece_jointe BIGINT NOT NULL, ordre INTEGER NOT NULL DEFAULT 0, data TEXT NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS piece_jointe_imessage (no_piece_jointe_imessage BIGINT NOT NULL PRIMARY KEY, no_piece_jointe BIGINT NOT NULL, no_imessage BIGINT NOT NULL);
