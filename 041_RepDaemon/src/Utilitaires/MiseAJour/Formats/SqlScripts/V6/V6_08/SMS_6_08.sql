-- SMS_6_08's clean-up drops pays.mobile_prefix (added by pays_6_00) and getvalidtelforsms(), which
-- nothing calls: the script puts the column back.
ALTER TABLE pays ADD COLUMN IF NOT EXISTS mobile_prefix VARCHAR(10) NOT NULL DEFAULT '';
