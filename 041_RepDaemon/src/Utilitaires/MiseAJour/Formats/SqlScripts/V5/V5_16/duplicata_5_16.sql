-- The NF525 duplicates (Duplicata_5_16's clean-up drops the table; NF525_2_1_10_00 adds version
-- and motif).
CREATE TABLE duplicata (no_duplicata BIGINT NOT NULL PRIMARY KEY);
