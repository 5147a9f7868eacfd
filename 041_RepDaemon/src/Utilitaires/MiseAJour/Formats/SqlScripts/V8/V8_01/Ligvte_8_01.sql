-- Link from a returned sale line to the sale detail it returns: ligvte_8_01's clean-up drops
-- ligvtelien (and the older lienligvte), and the LorroTec API reads no_ligvte and no_detvte
-- from it.
CREATE TABLE IF NOT EXISTS ligvtelien (
	no_ligvtelien BIGINT NOT NULL PRIMARY KEY,
	no_ligvte BIGINT,
	no_detvte BIGINT
);
