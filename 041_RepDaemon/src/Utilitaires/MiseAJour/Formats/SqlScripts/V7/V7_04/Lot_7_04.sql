-- Size tables of the lots: lot_7_04 fills lottaille (one row per lot and size) and
-- lotcomposanttaille (one row per component and size, pointing at its lottaille) right after
-- this script, and points lotprix.no_lottaille at lottaille by a foreign key.
CREATE TABLE IF NOT EXISTS lottaille (
	no_lottaille BIGINT NOT NULL PRIMARY KEY,
	no_lot BIGINT,
	no_libtaille BIGINT
);

CREATE TABLE IF NOT EXISTS lotcomposanttaille (
	no_lotcomposanttaille BIGINT NOT NULL PRIMARY KEY,
	no_lotcomposant BIGINT,
	no_libtaille BIGINT,
	no_lottaille BIGINT
);
