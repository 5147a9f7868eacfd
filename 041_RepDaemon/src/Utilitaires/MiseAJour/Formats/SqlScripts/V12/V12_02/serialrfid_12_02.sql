-- RFID serial numbers: the label printing (017 EltronBon) inserts nur, gtin, no_magasin and
-- no_dispotaille into serialrfid and takes its number, the serial (serialrfid) counted per GTIN
-- and NUR; SerialRFID_13_02 adds no_magasin to older bases.
CREATE TABLE IF NOT EXISTS serialrfid (
	no_serialrfid BIGINT NOT NULL PRIMARY KEY,
	nur INTEGER,
	gtin VARCHAR(14),
	no_magasin BIGINT,
	no_dispotaille BIGINT,
	serialrfid BIGINT
);
