-- MvtMagasin_4_08 adds and fills t_dateoriginale itself; the movements made after it get today's date.
ALTER TABLE mvtmagasin ALTER COLUMN t_dateoriginale SET DEFAULT CURRENT_DATE;
