-- The grand totals per fiscal year: ModeEcole_7_05 (and NF525_2_1_10_00) add their columns right
-- after this script, and ModeEcole_7_05 disables and enables its triggers; its clean-up drops it.
CREATE TABLE IF NOT EXISTS grandtotalperiodeexercice (
	no_grandtotalperiodeexercice BIGINT NOT NULL PRIMARY KEY
);
