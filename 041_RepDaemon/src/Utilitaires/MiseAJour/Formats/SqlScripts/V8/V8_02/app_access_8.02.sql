-- Accesses of outside applications: the access cache (033 MetierAppAccess) reads these columns of
-- app_access, which no step adds (apps_id, no_profil, multirep, test_mode and
-- no_rep_replicateur_use come from the steps). app_access_8_024 drops authorized_api, in a
-- transaction that a missing column would abort.
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS authorized_api TEXT;
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS guid VARCHAR(64) NOT NULL DEFAULT '';
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS secret VARCHAR(255) NOT NULL DEFAULT '';
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS title VARCHAR(255) NOT NULL DEFAULT '';
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS no_rep_replicateur BIGINT;
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS suspended BOOLEAN NOT NULL DEFAULT false;
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS only_root BOOLEAN NOT NULL DEFAULT false;
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS options TEXT NOT NULL DEFAULT '';
ALTER TABLE app_access ADD COLUMN IF NOT EXISTS quarantaine INTEGER NOT NULL DEFAULT 0;
