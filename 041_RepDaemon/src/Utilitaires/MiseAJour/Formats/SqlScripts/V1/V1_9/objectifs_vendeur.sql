-- Sales targets per salesperson and day (Objectifs_Vendeur_1_9), as 025 ManageObjectifs reads
-- and writes them.
CREATE TABLE objectifs_vendeur (
	no_objectifs_vendeur BIGINT NOT NULL PRIMARY KEY,
	no_vendeur BIGINT NOT NULL,
	date_vte DATE NOT NULL,
	ca_prev NUMERIC(12,2) NOT NULL DEFAULT 0,
	quarantaine INTEGER NOT NULL DEFAULT 0
);
