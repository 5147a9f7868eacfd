-- Mailing campaigns and their customers (Mailing_4_11's clean-up drops both tables;
-- dateretourmailing(), made by Mailing_4_13_2, joins them; the campaign keeps what the old
-- entmail held: label, dates, counters and turnover, and its sending parameters).
CREATE TABLE mailing (
	no_mailing BIGINT NOT NULL PRIMARY KEY,
	libelle VARCHAR(255) NOT NULL DEFAULT '',
	date_exp DATE,
	date_clo DATE,
	params TEXT NOT NULL DEFAULT '',
	n_cl_lus INTEGER NOT NULL DEFAULT 0,
	n_cl_sel INTEGER NOT NULL DEFAULT 0,
	n_cl_ret INTEGER NOT NULL DEFAULT 0,
	n_fam_sel INTEGER NOT NULL DEFAULT 0,
	n_article INTEGER NOT NULL DEFAULT 0,
	ca NUMERIC(14,4) NOT NULL DEFAULT 0,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE mailingmembre (no_mailing BIGINT NOT NULL, no_membre BIGINT NOT NULL, no_bon BIGINT, PRIMARY KEY (no_mailing, no_membre));
