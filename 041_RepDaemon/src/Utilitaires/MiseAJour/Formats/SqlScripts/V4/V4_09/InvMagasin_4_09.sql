-- The stores of an inventory and their new articles (Inventaire_4_09_2 then renames qtransite
-- to qtransit; CorrectionDelete_5_10 adds the keys to invent, magasin and article).
CREATE TABLE invmagasin (no_invmagasin BIGINT NOT NULL PRIMARY KEY, no_invent BIGINT NOT NULL, no_magasin BIGINT NOT NULL);
CREATE TABLE invnewarticle (no_invmagasin BIGINT NOT NULL, no_article BIGINT NOT NULL, qtransite INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (no_invmagasin, no_article));
