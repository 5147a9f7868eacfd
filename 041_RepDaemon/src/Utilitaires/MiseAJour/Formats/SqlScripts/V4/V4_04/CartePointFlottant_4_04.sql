-- The loyalty counters of a card and its dated (floating) points: Carte_4_0 sets the counters'
-- defaults right after this script with plain statements and its clean-up drops
-- cartepointflottant; the card code reads the counters as integers and the dated points by card.
ALTER TABLE carte ADD COLUMN IF NOT EXISTS n_article INTEGER;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS n_passage INTEGER;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS total_article INTEGER;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS total_passage INTEGER;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS n_point INTEGER;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS p_rem NUMERIC(14,4);
CREATE TABLE cartepointflottant (no_cartepointflottant BIGINT NOT NULL PRIMARY KEY, no_carte BIGINT NOT NULL, date_point DATE, n_point INTEGER NOT NULL DEFAULT 0);
-- The stores a card type is valid in (none listed = valid everywhere, as the card code reads it);
-- CorrectionDelete_5_10 gives it its key (no_typecarte, no_magasin) and its foreign keys.
CREATE TABLE IF NOT EXISTS cartemagasin (no_typecarte BIGINT NOT NULL, no_magasin BIGINT NOT NULL);
