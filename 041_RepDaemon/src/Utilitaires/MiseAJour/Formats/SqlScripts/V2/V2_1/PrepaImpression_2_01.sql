-- Label-printing batches (PrepaImpression_2_01): a named batch and when it was printed
-- (PrepaImpression_2_03 and 2_05 add the label and the number of labels).
CREATE TABLE prepaimpression (
	no_prepaimpression BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	dateimpression TIMESTAMP,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
