-- Stock alerts (Alerte_2_02): an alert and the articles it watches.
CREATE TABLE alerte (
	no_alerte BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE alerte_article (
	no_alerte_article BIGINT NOT NULL PRIMARY KEY,
	no_alerte BIGINT NOT NULL REFERENCES alerte (no_alerte) ON UPDATE CASCADE ON DELETE CASCADE,
	no_article BIGINT NOT NULL REFERENCES article (no_article) ON UPDATE CASCADE ON DELETE CASCADE
);
