-- The NF525 grand totals: GrandTotal2_5_16's clean-up drops grandtotal and the grand-total columns
-- of entvte that GrandTotal_5_16 added (gt, gtp, signature, montantpartaux), so the script makes
-- the table with the same figures and puts the entvte columns back (ModeEcole_7_05 and
-- NF525_2_1_10_00 add the _dv and _fac variants).
CREATE TABLE grandtotal (
	no_grandtotal BIGINT NOT NULL PRIMARY KEY,
	gt NUMERIC(14,4) NOT NULL DEFAULT 0,
	gtp NUMERIC(16,4) NOT NULL DEFAULT 0,
	signature VARCHAR NOT NULL DEFAULT '',
	montantpartaux VARCHAR NOT NULL DEFAULT ''
);
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS gt NUMERIC(14,4);
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS gtp NUMERIC(16,4);
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS signature VARCHAR;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS montantpartaux VARCHAR;
