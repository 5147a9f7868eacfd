-- What the business classes read that the upgrade steps do not make, made after the boot and only when
-- missing: an extension and an aggregate, then the barcode column critcode no longer has and the
-- dates a card is given.
CREATE EXTENSION IF NOT EXISTS fuzzystrmatch;
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');
ALTER TABLE critcode DROP COLUMN IF EXISTS code;
-- A card is given its dates when made (the merge reads date_emit and date_passage as set).
ALTER TABLE carte ALTER COLUMN date_emit SET DEFAULT CURRENT_DATE, ALTER COLUMN date_passage SET DEFAULT CURRENT_DATE;
