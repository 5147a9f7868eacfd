-- Prepaid cards (CartePaiement_2_00, which links a payment to its card and adds the reload and
-- prepaid-card payment kinds): the card model's settings by criterion (one per criterion, as
-- Cp_Carte_5_11 indexes it), the stores that take it, and the cards sold.
CREATE TABLE cp_param (
	no_cp_param BIGINT NOT NULL PRIMARY KEY,
	no_critmod BIGINT REFERENCES critmod (no_critmod) ON UPDATE CASCADE ON DELETE CASCADE,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE cp_magasin (
	no_cp_param BIGINT NOT NULL REFERENCES cp_param (no_cp_param) ON UPDATE CASCADE ON DELETE CASCADE,
	no_magasin BIGINT NOT NULL REFERENCES magasin (no_magasin) ON UPDATE CASCADE ON DELETE CASCADE,
	PRIMARY KEY (no_cp_param, no_magasin)
);

CREATE TABLE cp_carte (
	no_cp_carte BIGINT NOT NULL PRIMARY KEY,
	no_cp_param BIGINT REFERENCES cp_param (no_cp_param) ON UPDATE CASCADE ON DELETE RESTRICT,
	no_code BIGINT,
	no_membre BIGINT,
	solde NUMERIC(16,4) NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);

ALTER TABLE modreg ADD CONSTRAINT modreg_no_cp_carte_fkey FOREIGN KEY (no_cp_carte) REFERENCES cp_carte (no_cp_carte) ON UPDATE CASCADE ON DELETE RESTRICT;
