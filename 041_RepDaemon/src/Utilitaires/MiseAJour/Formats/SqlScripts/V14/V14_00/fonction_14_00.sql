-- Last-modified stamps of stock movements at 14.00: the triggers fonction_14_00 then creates on
-- mvtmagasin and mvtent call ilastmodif() (baseSOS.sql), which sets t_lastmodif.
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE mvtent ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP;
