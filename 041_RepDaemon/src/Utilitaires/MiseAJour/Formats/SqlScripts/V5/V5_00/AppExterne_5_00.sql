-- Outside applications bound to a profile (AppExterne_5_00's clean-up drops the table;
-- CorrectionDelete_5_10 adds the unique guid and the key to profil; the outside-app code keeps
-- its XML options).
CREATE TABLE app_externe (no_app_externe BIGINT NOT NULL PRIMARY KEY, no_profil BIGINT, guid VARCHAR(64), libelle VARCHAR(50) NOT NULL DEFAULT '', options TEXT);
