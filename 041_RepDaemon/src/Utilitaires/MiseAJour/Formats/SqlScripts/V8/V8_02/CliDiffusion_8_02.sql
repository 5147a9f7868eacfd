-- Marketing consents: CliDiffusion_8_2 fills clidiffusion (no_clidiffusion, libelle, protected,
-- canal) right after this script; CliDiffusion_convert_8_02 and the customer code link each
-- customer to them in clidiffusionlien (no_membre, no_clidiffusion, dateentrer); the customer
-- export reads clidiffusion.tagmeta.
CREATE TABLE IF NOT EXISTS clidiffusion (
	no_clidiffusion BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	protected BOOLEAN NOT NULL DEFAULT false,
	canal INTEGER NOT NULL DEFAULT 0,
	tagmeta VARCHAR(50),
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS clidiffusionlien (
	no_clidiffusionlien BIGINT NOT NULL PRIMARY KEY,
	no_membre BIGINT NOT NULL,
	no_clidiffusion BIGINT NOT NULL,
	dateentrer TIMESTAMP
);
