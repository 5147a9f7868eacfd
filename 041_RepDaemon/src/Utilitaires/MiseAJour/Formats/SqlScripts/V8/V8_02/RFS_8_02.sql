-- The classification tree that replaces rayon / famille / sous_famille: rfs_8_02 copies those
-- rows (and si_rayon / si_famille / si_sous_famille) into classification and si_classification
-- right after this script, with the columns below; its clean-up drops them and the
-- no_classification columns; rfsDIF_8_02 fills the no_classification columns. Readers (label
-- printing, showroom views, getclassificationcourt of Classification_13_03) use t_niveau (1 for a
-- root) and t_coderef (the row's code), kept by the trigger below.
CREATE TABLE IF NOT EXISTS classification (
	no_classification BIGINT NOT NULL PRIMARY KEY,
	no_classificationlien BIGINT,
	code VARCHAR(50),
	hscode VARCHAR(50),
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	no_grille_taille BIGINT,
	no_groupe_taxe BIGINT,
	no_etiquette BIGINT,
	no_saison BIGINT,
	terminal BOOLEAN NOT NULL DEFAULT false,
	protected BOOLEAN NOT NULL DEFAULT false,
	quarantaine INTEGER NOT NULL DEFAULT 0,
	t_niveau INTEGER NOT NULL DEFAULT 1,
	t_coderef VARCHAR(50)
);

CREATE OR REPLACE FUNCTION iclassification() RETURNS trigger AS $BODY$
BEGIN
	NEW.t_coderef = NEW.code;
	NEW.t_niveau = COALESCE((SELECT t_niveau + 1 FROM classification WHERE no_classification = NEW.no_classificationlien), 1);
	RETURN NEW;
END
$BODY$ LANGUAGE plpgsql;

DROP TRIGGER IF EXISTS iclassification ON classification;
CREATE TRIGGER iclassification BEFORE INSERT OR UPDATE ON classification FOR EACH ROW EXECUTE PROCEDURE iclassification();

CREATE TABLE IF NOT EXISTS si_classification (
	no_si_classification BIGINT NOT NULL PRIMARY KEY,
	no_si_site BIGINT,
	no_classification BIGINT,
	no_sequencephoto BIGINT,
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	description TEXT NOT NULL DEFAULT '',
	smart_url VARCHAR(255) NOT NULL DEFAULT '',
	summary TEXT NOT NULL DEFAULT '',
	ordre INTEGER NOT NULL DEFAULT 0
);

ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS no_classification BIGINT;
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS protected BOOLEAN NOT NULL DEFAULT false;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_classification BIGINT;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_classification BIGINT;
ALTER TABLE cpt_liencomptarfs ADD COLUMN IF NOT EXISTS no_classification BIGINT;
ALTER TABLE si_transporteur ADD COLUMN IF NOT EXISTS no_classification BIGINT;
