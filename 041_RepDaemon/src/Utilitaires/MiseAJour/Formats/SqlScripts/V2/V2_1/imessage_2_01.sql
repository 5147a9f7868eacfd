-- Internal messages (imessage_2_01): the message, and one row per recipient profile with its
-- folder and read flag, as 033 UMessage writes them (priority and date_modified come with
-- IMessage_2_03 and IMessageProfil_2_07).
CREATE TABLE imessage (
	no_imessage BIGINT NOT NULL PRIMARY KEY,
	subject VARCHAR(255) NOT NULL DEFAULT '',
	fromname VARCHAR(255) NOT NULL DEFAULT '',
	toname TEXT NOT NULL DEFAULT '',
	dateposted TIMESTAMP NOT NULL DEFAULT now(),
	havepj BOOLEAN NOT NULL DEFAULT false,
	smallbody TEXT NOT NULL DEFAULT '',
	message TEXT NOT NULL DEFAULT ''
);

CREATE TABLE imessageprofil (
	no_imessageprofil BIGINT NOT NULL PRIMARY KEY,
	no_imessage BIGINT NOT NULL REFERENCES imessage (no_imessage) ON UPDATE CASCADE ON DELETE CASCADE,
	no_profil BIGINT NOT NULL,
	directory VARCHAR(20) NOT NULL DEFAULT '',
	shown INTEGER NOT NULL DEFAULT 0
);
