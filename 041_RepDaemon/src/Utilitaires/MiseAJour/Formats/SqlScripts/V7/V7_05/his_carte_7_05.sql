-- Card history: hiscarte_7_05's clean-up drops his_carte, Carte_8_01 and Carte_11_5 add columns
-- to it, the customer merge (028 MetierClient) moves its rows from one card to another, and the
-- loyalty card (028 MetierCarteClient) writes one row per change of a card: who, which card type,
-- when, what kind of change, and the points, articles, visits and sales it moved.
CREATE TABLE IF NOT EXISTS his_carte (
	no_his_carte BIGINT NOT NULL PRIMARY KEY,
	no_carte BIGINT,
	no_membre BIGINT,
	no_typecarte BIGINT,
	date_modif TIMESTAMP,
	typemodification INTEGER NOT NULL DEFAULT 0,
	n_point INTEGER DEFAULT 0,
	n_article INTEGER DEFAULT 0,
	n_passage INTEGER DEFAULT 0,
	vente NUMERIC(16,4) DEFAULT 0
);
