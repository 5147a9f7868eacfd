-- Web shop publication (SiteInternet_1_6): the shop tables that CritMod_4_00 finds at 3.49
-- (carriers and their shipping-cost grids, price ranges, order payments, parcel details,
-- address redirections, departments, families, sub-families, the four categories, stores,
-- criteria and ratings published, themes and their models), and on every published table an ipsrev column, the revision the
-- shop last received, which goes back to 0 when the row must be sent again.
CREATE TABLE si_transporteur (
	no_si_transporteur BIGINT NOT NULL PRIMARY KEY,
	no_sous_famille BIGINT,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	quarantaine INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE si_grille_fports (
	no_si_grille_fports BIGINT NOT NULL PRIMARY KEY,
	no_si_transporteur BIGINT REFERENCES si_transporteur (no_si_transporteur) ON UPDATE CASCADE ON DELETE CASCADE,
	libelle VARCHAR(50) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS si_det_fports (no_si_det_fports BIGINT NOT NULL PRIMARY KEY);
ALTER TABLE si_det_fports
	ADD COLUMN no_si_grille_fports BIGINT REFERENCES si_grille_fports (no_si_grille_fports) ON UPDATE CASCADE ON DELETE CASCADE,
	ADD COLUMN poids INTEGER NOT NULL DEFAULT 0,
	ADD COLUMN prix NUMERIC(14,4) NOT NULL DEFAULT 0;
CREATE TABLE si_gamme_prix (
	no_si_gamme_prix BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT NOT NULL REFERENCES si_site (no_si_site) ON UPDATE CASCADE ON DELETE CASCADE,
	prixmini NUMERIC(14,2) NOT NULL DEFAULT 0,
	prixmaxi NUMERIC(14,2) NOT NULL DEFAULT 0
);
CREATE TABLE si_modreg (
	no_si_modreg BIGINT NOT NULL PRIMARY KEY,
	no_si_entcdecli BIGINT NOT NULL,
	no_reglement BIGINT,
	no_bon BIGINT,
	montant NUMERIC(16,4) NOT NULL DEFAULT 0
);
CREATE TABLE si_colisdet (
	no_si_colisdet BIGINT NOT NULL PRIMARY KEY,
	no_si_colis BIGINT NOT NULL,
	no_si_detcdecli BIGINT,
	qte INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE si_alias_redirection (
	no_si_alias_redirection BIGINT NOT NULL PRIMARY KEY,
	url_source VARCHAR(255) NOT NULL DEFAULT '',
	url_destination VARCHAR(255) NOT NULL DEFAULT '',
	date_redirection DATE,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE si_critmod (
	no_si_critmod BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT NOT NULL REFERENCES si_site (no_si_site) ON UPDATE CASCADE ON DELETE CASCADE,
	no_critmod BIGINT NOT NULL,
	published INTEGER NOT NULL DEFAULT 0,
	libelle VARCHAR(255),
	description TEXT,
	flags INTEGER NOT NULL DEFAULT 0,
	new_until DATE,
	date_first_publish DATE
);
CREATE TABLE si_userrating (
	no_si_userrating BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT,
	no_modele BIGINT,
	no_membre BIGINT,
	note INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE si_rayon (no_si_rayon BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_rayon BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, smart_url VARCHAR(255), summary TEXT, ordre INTEGER NOT NULL DEFAULT 0);
CREATE TABLE si_famille (no_si_famille BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_famille BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, smart_url VARCHAR(255), summary TEXT, ordre INTEGER NOT NULL DEFAULT 0);
CREATE TABLE si_sous_famille (no_si_sous_famille BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_sous_famille BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, smart_url VARCHAR(255), summary TEXT, ordre INTEGER NOT NULL DEFAULT 0);
CREATE TABLE si_categorie1 (no_si_categorie1 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_categorie1 BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, summary TEXT);
CREATE TABLE si_categorie2 (no_si_categorie2 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_categorie2 BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, summary TEXT);
CREATE TABLE si_categorie3 (no_si_categorie3 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_categorie3 BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, summary TEXT);
CREATE TABLE si_categorie4 (no_si_categorie4 BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_categorie4 BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT, summary TEXT);
CREATE TABLE si_magasin (no_si_magasin BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_magasin BIGINT NOT NULL, no_sequencephoto BIGINT, libelle VARCHAR(255), description TEXT);
CREATE TABLE groupetheme (no_groupetheme BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE theme (no_theme BIGINT NOT NULL PRIMARY KEY, no_groupetheme BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE thememodele (no_thememodele BIGINT NOT NULL PRIMARY KEY, no_theme BIGINT NOT NULL, no_modele BIGINT NOT NULL);
CREATE TABLE si_theme (no_si_theme BIGINT NOT NULL PRIMARY KEY, no_si_site BIGINT NOT NULL, no_theme BIGINT, no_sequencephoto BIGINT, libelle VARCHAR(255));

ALTER TABLE pays ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE categorie1 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE categorie2 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE categorie3 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE categorie4 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE niveau1 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE niveau2 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE niveau3 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE niveau4 ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE rayon ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE famille ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE sous_famille ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE marque ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE libtaille ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE grille_taille ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE collection ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE article ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_site ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE groupetheme ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE theme ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE membre ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE adresses ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_detcdecli ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_gamme_prix ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE photo ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE sequencephoto ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_transporteur ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_det_fports ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_grille_fports ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_colis ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_colisdet ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_modreg ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_alias_redirection ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_userrating ADD COLUMN ipsrev INTEGER NOT NULL DEFAULT 0;

-- A model goes back to revision 0 when one of its published columns changes (Modele_3_04 later
-- adds encombrement to the list).
CREATE OR REPLACE FUNCTION ipsrevsetmodele() RETURNS trigger AS $BODY$
BEGIN
	IF (TG_OP = 'UPDATE') THEN
		IF ((old.ipsrev = new.ipsrev) AND (old.no_marque <> new.no_marque OR old.no_categorie1 <> new.no_categorie1 OR old.no_categorie2 <> new.no_categorie2 OR old.no_categorie3 <> new.no_categorie3 OR old.no_categorie4 <> new.no_categorie4 OR old.code_modele <> new.code_modele OR old.libelle <> new.libelle OR old.quarantaine <> new.quarantaine)) THEN
			new.ipsrev = 0;
		END IF;
	ELSE
		new.ipsrev = 0;
	END IF;
	RETURN new;
END
$BODY$ LANGUAGE plpgsql;

CREATE TRIGGER ipsrevsetmodele BEFORE INSERT OR UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE ipsrevsetmodele();
