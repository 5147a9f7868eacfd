-- Outside keys of customers (CacheMembre_5_06's clean-up drops the table, CacheMembre_4_10 runs
-- the script first): the customer code reads cle by no_membre; cachemembre_7_00 adds prefix.
CREATE TABLE cachemembre (no_cachemembre BIGINT NOT NULL PRIMARY KEY, no_membre BIGINT NOT NULL, cle VARCHAR(50) NOT NULL DEFAULT '');
