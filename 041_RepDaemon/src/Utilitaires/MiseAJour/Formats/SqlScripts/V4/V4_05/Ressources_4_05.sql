-- Files kept in the base (the attachments move there in piece_jointe_4_05: name, mimetype, size,
-- md5), their data in ordered blocks. mvtdet_5_11 drops both tables in its clean-up (the key
-- CorrectionDelete_5_10 adds between them can keep ressource) and runs this script again.
CREATE TABLE IF NOT EXISTS ressource (
	no_ressource BIGINT NOT NULL PRIMARY KEY,
	name VARCHAR(255) NOT NULL DEFAULT '',
	mimetype VARCHAR(255) NOT NULL DEFAULT '',
	size BIGINT NOT NULL DEFAULT 0,
	md5 VARCHAR(32) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS ressource_data (
	no_ressource BIGINT NOT NULL,
	"position" INTEGER NOT NULL,
	data BYTEA,
	PRIMARY KEY (no_ressource, "position")
);
-- piece_jointe_4_05 (4.0512) reads each attachment's type (its file extension), md5 and
-- quarantaine, which the attachment table of 2.04 lacks.
ALTER TABLE piece_jointe ADD COLUMN IF NOT EXISTS type VARCHAR(255) NOT NULL DEFAULT '';
ALTER TABLE piece_jointe ADD COLUMN IF NOT EXISTS md5 VARCHAR(32) NOT NULL DEFAULT '';
ALTER TABLE piece_jointe ADD COLUMN IF NOT EXISTS quarantaine INTEGER NOT NULL DEFAULT 0;
