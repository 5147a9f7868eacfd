-- Profile groups (GroupeProfils_2_02, which drops both tables first): a group's name, rights and
-- quarantine, and the profiles it holds, as ChangeRightsForEveryone and CmdIMPORTSCHREP read them.
CREATE TABLE groupe_profils (
	no_groupe_profils BIGINT NOT NULL PRIMARY KEY,
	groupname VARCHAR(50) NOT NULL DEFAULT '',
	rights TEXT NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE groupe_profils_composition (
	no_groupe_profils_composition BIGINT NOT NULL PRIMARY KEY,
	no_groupe_profils BIGINT NOT NULL REFERENCES groupe_profils (no_groupe_profils) ON UPDATE CASCADE ON DELETE CASCADE,
	no_profil BIGINT NOT NULL REFERENCES profil (no_profil) ON UPDATE CASCADE ON DELETE CASCADE
);
