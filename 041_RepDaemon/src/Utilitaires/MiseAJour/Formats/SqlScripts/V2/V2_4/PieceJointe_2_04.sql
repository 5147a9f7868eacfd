-- Attachments of internal messages (Piecejointe_2_04, which drops the three tables first): the
-- file, its content in ordered text blocks, and the messages it is attached to, as 033 UMessage
-- writes them. A file no message holds any more goes with its last link
-- (piecejointeimessage_8_01 later drops this delete trigger).
CREATE TABLE piece_jointe (
	no_piece_jointe BIGINT NOT NULL PRIMARY KEY,
	name VARCHAR(255) NOT NULL DEFAULT '',
	size BIGINT NOT NULL DEFAULT 0,
	total_block INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE piece_jointe_data (
	no_piece_jointe_data BIGINT NOT NULL PRIMARY KEY,
	no_piece_jointe BIGINT NOT NULL REFERENCES piece_jointe (no_piece_jointe) ON UPDATE CASCADE ON DELETE CASCADE,
	ordre INTEGER NOT NULL DEFAULT 0,
	data TEXT
);

CREATE TABLE piece_jointe_imessage (
	no_piece_jointe_imessage BIGINT NOT NULL PRIMARY KEY,
	no_piece_jointe BIGINT NOT NULL REFERENCES piece_jointe (no_piece_jointe) ON UPDATE CASCADE ON DELETE CASCADE,
	no_imessage BIGINT NOT NULL REFERENCES imessage (no_imessage) ON UPDATE CASCADE ON DELETE CASCADE
);

CREATE OR REPLACE FUNCTION idelpiece_jointe_imessage() RETURNS trigger AS $BODY$
BEGIN
	DELETE FROM piece_jointe WHERE no_piece_jointe = old.no_piece_jointe AND NOT EXISTS (SELECT 1 FROM piece_jointe_imessage AS p WHERE p.no_piece_jointe = old.no_piece_jointe);
	RETURN old;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER idelpiece_jointe_imessage AFTER DELETE ON piece_jointe_imessage FOR EACH ROW EXECUTE PROCEDURE idelpiece_jointe_imessage();
