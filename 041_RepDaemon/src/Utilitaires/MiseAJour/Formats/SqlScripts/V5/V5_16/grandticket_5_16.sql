-- The NF525 grand total per ticket (GrandTicket_5_16's clean-up drops the table; ModeEcole_7_05
-- adds gtr and version).
CREATE TABLE grandticket (no_grandticket BIGINT NOT NULL PRIMARY KEY);
