-- The settings of a site as JSON (the PrestaShop link reads si_site.config; prestashop_5_04 loads
-- them at 5.04, for the sites of type 2 that si_site_4_044 introduces).
ALTER TABLE si_site ADD COLUMN IF NOT EXISTS config TEXT NOT NULL DEFAULT '';
