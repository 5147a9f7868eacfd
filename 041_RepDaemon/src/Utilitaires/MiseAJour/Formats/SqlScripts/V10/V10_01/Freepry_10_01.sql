-- freepry: Freepry_10_01's clean-up drops it (and re_freepry), and the customer merge (028
-- MetierClient) moves its rows from one customer (no_membre) to another. Nothing shows the
-- columns of re_freepry, and nothing reads it.
CREATE TABLE IF NOT EXISTS freepry (
	no_freepry BIGINT NOT NULL PRIMARY KEY,
	no_membre BIGINT
);
