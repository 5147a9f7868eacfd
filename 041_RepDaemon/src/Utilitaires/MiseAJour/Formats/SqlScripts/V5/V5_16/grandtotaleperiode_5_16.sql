-- The NF525 grand totals per period (GrandTotalPeriode_5_16's clean-up drops the table;
-- grandtotalperiode_6_07 reopens periods by code_grandtotalperiode (yyyymm) and terminer).
CREATE TABLE grandtotalperiode (
	no_grandtotalperiode BIGINT NOT NULL PRIMARY KEY,
	code_grandtotalperiode VARCHAR(6) NOT NULL DEFAULT '',
	terminer TIMESTAMP,
	gt NUMERIC(14,4) NOT NULL DEFAULT 0,
	gtp NUMERIC(16,4) NOT NULL DEFAULT 0,
	signature VARCHAR NOT NULL DEFAULT '',
	montantpartaux VARCHAR NOT NULL DEFAULT ''
);
