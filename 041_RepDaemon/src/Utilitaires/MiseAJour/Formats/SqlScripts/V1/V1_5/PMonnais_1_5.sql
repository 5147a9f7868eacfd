-- Purchase and sale prices of an article in another currency (PaPvMonnaies_1_5; the article
-- merges of Correction_2_06 and Fusion_4_04 move its rows with the article).
CREATE TABLE pamonnaies (
	no_pamonnaies BIGINT NOT NULL PRIMARY KEY,
	no_article BIGINT NOT NULL REFERENCES article (no_article) ON UPDATE CASCADE ON DELETE CASCADE,
	no_monnaies BIGINT NOT NULL REFERENCES monnaies (no_monnaies) ON UPDATE CASCADE ON DELETE RESTRICT,
	pa NUMERIC(16,4) NOT NULL DEFAULT 0,
	pv NUMERIC(16,4) NOT NULL DEFAULT 0
);
