-- Customer orders taken at the till (LienCdeClient_2_00, which links vouchers to orders and
-- counts the quantity reserved on a sale detail): a sale line linked to the customer order it
-- serves, and the quantity of an article reserved by customer orders, which Reservation_2_00002
-- computes from the order details.
CREATE TABLE ligvtecdecli (
	no_ligvtecdecli BIGINT NOT NULL PRIMARY KEY,
	no_ligvte BIGINT NOT NULL REFERENCES ligvte (no_ligvte) ON UPDATE CASCADE ON DELETE CASCADE,
	no_si_entcdecli BIGINT NOT NULL REFERENCES si_entcdecli (no_si_entcdecli) ON UPDATE CASCADE ON DELETE CASCADE
);

ALTER TABLE article ADD COLUMN qrev tqte NOT NULL DEFAULT 0;
