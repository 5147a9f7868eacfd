-- The sale plans that replace entsol/prix_solde (Solde_3_50's clean-up drops these three tables;
-- the plans are then written by MetierSolde): a header (SoldeEntete_4_15 fills the dates of
-- those with alldate), its stores with their markdown dates, and the prices per article (p1..p6
-- markdown rates, narrowed by soldeprix_5_03; pvs1..pvs6).
CREATE TABLE soldeentete (
	no_soldeentete BIGINT NOT NULL PRIMARY KEY,
	code VARCHAR(50) NOT NULL DEFAULT '',
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	date_debut DATE,
	date_fin DATE,
	promotion BOOLEAN NOT NULL DEFAULT false,
	internet BOOLEAN NOT NULL DEFAULT false,
	magasin BOOLEAN NOT NULL DEFAULT true,
	ndemarque INTEGER NOT NULL DEFAULT 1,
	alldate BOOLEAN NOT NULL DEFAULT false,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE soldemagasin (
	no_soldemagasin BIGINT NOT NULL PRIMARY KEY,
	no_soldeentete BIGINT NOT NULL,
	no_magasin BIGINT NOT NULL,
	date1 DATE,
	date2 DATE,
	date3 DATE,
	date4 DATE,
	date5 DATE,
	date6 DATE,
	date_fin DATE,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE soldeprix (
	no_soldeprix BIGINT NOT NULL PRIMARY KEY,
	no_soldemagasin BIGINT NOT NULL,
	no_article BIGINT NOT NULL,
	p1 NUMERIC(12,4) NOT NULL DEFAULT 0,
	p2 NUMERIC(12,4) NOT NULL DEFAULT 0,
	p3 NUMERIC(12,4) NOT NULL DEFAULT 0,
	p4 NUMERIC(12,4) NOT NULL DEFAULT 0,
	p5 NUMERIC(12,4) NOT NULL DEFAULT 0,
	p6 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs1 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs2 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs3 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs4 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs5 NUMERIC(12,4) NOT NULL DEFAULT 0,
	pvs6 NUMERIC(12,4) NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
