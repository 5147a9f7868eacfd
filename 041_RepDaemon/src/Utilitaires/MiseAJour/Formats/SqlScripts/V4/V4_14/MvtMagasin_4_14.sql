-- The totals of a store movement by quantity kind (a = cancelled, cde = ordered, mvt = moved,
-- mvtcde = moved on order) at purchase price, price before and after tax: Facture_6_03 (6.0304)
-- reads t_pvht_mvt, entrer_11_5 widens all twelve.
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pa_a NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pa_cde NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pa_mvt NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pa_mvtcde NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvht_a NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvht_cde NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvht_mvt NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvht_mvtcde NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvttc_a NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvttc_cde NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvttc_mvt NUMERIC(14,4) NOT NULL DEFAULT 0;
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_pvttc_mvtcde NUMERIC(14,4) NOT NULL DEFAULT 0;
