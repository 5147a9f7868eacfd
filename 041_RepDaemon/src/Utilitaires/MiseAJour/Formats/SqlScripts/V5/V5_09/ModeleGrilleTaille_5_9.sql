-- Groups of size grids: Groupe_Taille_5_09's clean-up drops groupe_taille and the
-- no_groupe_taille columns of grille_taille and grille_qte, and puts back the trigger immodeles,
-- which this script drops.
CREATE TABLE groupe_taille (no_groupe_taille BIGINT NOT NULL PRIMARY KEY, libelle VARCHAR(50) NOT NULL DEFAULT '');
ALTER TABLE grille_taille ADD COLUMN no_groupe_taille BIGINT;
ALTER TABLE IF EXISTS grille_qte ADD COLUMN IF NOT EXISTS no_groupe_taille BIGINT;
DROP TRIGGER IF EXISTS immodeles ON modele;
