-- Payment schedules of the supplier invoices (EntCde_2_08, which links the order headers to their
-- schedule, and Entcde_2_089, which runs this again): the movements are linked to their schedule
-- too, as EntEch_2_08 totals each schedule over both.
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS no_entech BIGINT;
