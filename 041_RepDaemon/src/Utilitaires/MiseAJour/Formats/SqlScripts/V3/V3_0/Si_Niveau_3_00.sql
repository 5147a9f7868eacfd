-- The web site's own labels for the four product levels: si_niveau1 to si_niveau4, one row per
-- site and level value (the web catalogue reads libelle, description; si_site_6_08 adds
-- generic_name and code_couleur; CorrectionDelete_5_10 adds the keys to si_site and niveauN).
CREATE TABLE si_niveau1 (no_si_niveau1 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_niveau1 BIGINT NOT NULL, libelle VARCHAR(255) NOT NULL DEFAULT '', description TEXT NOT NULL DEFAULT '');
CREATE TABLE si_niveau2 (no_si_niveau2 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_niveau2 BIGINT NOT NULL, libelle VARCHAR(255) NOT NULL DEFAULT '', description TEXT NOT NULL DEFAULT '');
CREATE TABLE si_niveau3 (no_si_niveau3 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_niveau3 BIGINT NOT NULL, libelle VARCHAR(255) NOT NULL DEFAULT '', description TEXT NOT NULL DEFAULT '');
CREATE TABLE si_niveau4 (no_si_niveau4 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_niveau4 BIGINT NOT NULL, libelle VARCHAR(255) NOT NULL DEFAULT '', description TEXT NOT NULL DEFAULT '');
