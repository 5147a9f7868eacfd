-- Revisions of sellers and profiles (rev_user_5_16's clean-up drops the table; the revision API
-- reads them by no_profil / no_vendeur and date_modif).
CREATE TABLE rev_user (no_rev_user BIGINT NOT NULL PRIMARY KEY, no_profil BIGINT, no_vendeur BIGINT, date_modif TIMESTAMP, md5 VARCHAR(32) NOT NULL DEFAULT '');
