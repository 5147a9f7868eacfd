-- Facture_4_02's clean-up drops facture.t_symbole, which this script adds: the invoice keeps the
-- currency symbol it was written in.
ALTER TABLE facture ADD COLUMN IF NOT EXISTS t_symbole CHAR(3) NOT NULL DEFAULT '';
