-- Run in two parts around the marker below: before the boot (nothing is needed there now:
-- baseSOS.sql and the upgrade steps make what the commands read), then the tests' own rows.
-- @@
-- The tests' own rows, once the boot is done: a table for the writes, and till 2 of store 1
-- closed on 29 Feb (perpetual total 100), open on 1 Mar with a sale of 30 (two lines, rates 1.2
-- and 1.055) and a training-mode sale of 5, its turnover not counted yet.
CREATE TABLE essai (
	no_essai BIGINT NOT NULL PRIMARY KEY,
	code VARCHAR(20) NOT NULL UNIQUE,
	libelle VARCHAR(50) NOT NULL DEFAULT '',
	qte INTEGER NOT NULL DEFAULT 0
);

INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse, cloture, gtp) VALUES (700, 1, '2024-02-29', 2, true, 100);
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES (701, 1, '2024-03-01', 2);
INSERT INTO ligvte (no_ligvte, no_entvte, pvtttc, modeecole) VALUES (710, 701, 30, false), (711, 701, 5, true);
INSERT INTO detvte (no_detvte, no_ligvte, pvt, remise) VALUES (720, 710, 22, 2), (721, 710, 10, 0), (722, 711, 5, 0);
INSERT INTO tvavte (no_tvavte, no_ligvte, taxe1, pvtttc) VALUES (730, 710, 1.2, 20), (731, 710, 1.055, 10), (732, 711, 1.2, 5);
UPDATE entvte SET ca_reel = 0;
