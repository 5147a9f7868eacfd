-- Stored definitions (reports, analyses, elements) by UID, which MetierDefinitions reads and
-- writes (creator NULL: shared by everyone). definitions_4_04_01 then adds selector and definitions_4_04_04/Definitions_5 add
-- protected, each with its own statement, so they are not made here. definitions_5_01 drops and
-- makes again definitions_no_profil_fkey inside a transaction, so the key is made here.
CREATE TABLE definitions (
	no_definitions BIGINT NOT NULL PRIMARY KEY,
	uid VARCHAR(255) NOT NULL UNIQUE,
	category INTEGER NOT NULL DEFAULT 0,
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	path VARCHAR(255) NOT NULL DEFAULT '',
	creator VARCHAR(255),
	no_profil BIGINT CONSTRAINT definitions_no_profil_fkey REFERENCES profil (no_profil) ON UPDATE CASCADE ON DELETE CASCADE,
	def TEXT,
	revision INTEGER NOT NULL DEFAULT 0,
	flag INTEGER NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
