-- What the service's commands read beyond the base that the boot makes: first the columns no
-- upgrade step makes, made only when missing (run before the boot too when the build holds no
-- upgrade step, since the boot reads some of them), then, once the boot is done, the tests' own
-- rows.
ALTER TABLE profil
	ADD COLUMN IF NOT EXISTS work VARCHAR(1) NOT NULL DEFAULT '1',
	ADD COLUMN IF NOT EXISTS workhourstart TIME NOT NULL DEFAULT '00:00:00',
	ADD COLUMN IF NOT EXISTS workhourend TIME NOT NULL DEFAULT '23:59:59',
	ADD COLUMN IF NOT EXISTS workstrdays VARCHAR(20) NOT NULL DEFAULT ',0,1,2,3,4,5,6,',
	ADD COLUMN IF NOT EXISTS workstrmonths VARCHAR(40) NOT NULL DEFAULT ',1,2,3,4,5,6,7,8,9,10,11,12,',
	ADD COLUMN IF NOT EXISTS sqlpoint TEXT NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS datafilters TEXT NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS tel VARCHAR(20) NOT NULL DEFAULT '',
	ADD COLUMN IF NOT EXISTS poste VARCHAR(20) NOT NULL DEFAULT '';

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
