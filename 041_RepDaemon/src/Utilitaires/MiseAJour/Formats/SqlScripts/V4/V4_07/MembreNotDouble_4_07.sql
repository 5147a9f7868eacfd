-- Pairs of customers marked as not duplicates of each other (MembreNotDouble_4_07's clean-up drops
-- the table; the customer code reads and removes pairs by no_membre and no_membredouble).
CREATE TABLE membrenotdouble (no_membrenotdouble BIGINT NOT NULL PRIMARY KEY, no_membre BIGINT NOT NULL, no_membredouble BIGINT NOT NULL);
