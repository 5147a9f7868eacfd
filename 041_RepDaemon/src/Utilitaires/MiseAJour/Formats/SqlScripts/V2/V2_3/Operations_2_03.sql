-- operations after Operations_2_02 (op_id, oa, p_nur, erreur dropped, maj, date_insert, RS,
-- no_magasins) brought to the layout the service reads and writes (baseSOS.sql): the arrival
-- order drawn from op_oa_seq (RepDaemon.PreloadNoMaximums sets it after the highest order), the
-- priority, size and flag of an operation, a NUR on 64 bits and the insert date by default.
-- typeop and erreur come back with Operations_2_04 and Operations_2_04bis.
CREATE SEQUENCE IF NOT EXISTS op_oa_seq;
SELECT setval('op_oa_seq', GREATEST((SELECT COALESCE(MAX(oa), 0) FROM operations), 1));
ALTER TABLE operations ALTER COLUMN oa SET DEFAULT nextval('op_oa_seq');
ALTER TABLE operations ALTER COLUMN p_nur TYPE BIGINT;
ALTER TABLE operations ADD COLUMN IF NOT EXISTS instruction TEXT,
	ADD COLUMN IF NOT EXISTS priority INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS opsize INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN IF NOT EXISTS flag INTEGER NOT NULL DEFAULT 0;
UPDATE operations SET date_insert = now() WHERE date_insert IS NULL;
ALTER TABLE operations ALTER COLUMN date_insert SET DEFAULT now(), ALTER COLUMN date_insert SET NOT NULL;
