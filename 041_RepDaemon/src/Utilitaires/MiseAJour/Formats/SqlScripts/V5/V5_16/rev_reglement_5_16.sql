-- Revisions of payment types (rev_reglement_5_16's clean-up drops the table; the revision API reads
-- them by no_reglement and date_modif).
CREATE TABLE rev_reglement (no_rev_reglement BIGINT NOT NULL PRIMARY KEY, no_reglement BIGINT, date_modif TIMESTAMP, md5 VARCHAR(32) NOT NULL DEFAULT '');
