-- Pack grids (Colis_4_04's clean-up drops colisgrille and colistaille; critmod.no_colisgrille is
-- added by the step): a grid per size grid, its sizes by code (colis_5_09 groups them by
-- no_colisgrille and codetaille, with array_accum).
CREATE TABLE colisgrille (no_colisgrille BIGINT NOT NULL PRIMARY KEY, no_grille_taille BIGINT);
CREATE TABLE colistaille (no_colistaille BIGINT NOT NULL PRIMARY KEY, no_colisgrille BIGINT NOT NULL, codetaille VARCHAR(20) NOT NULL DEFAULT '');
