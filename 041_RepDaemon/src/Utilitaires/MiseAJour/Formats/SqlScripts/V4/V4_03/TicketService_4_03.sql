-- The service tickets (TicketService_4_03's clean-up drops the table): one per model variant
-- (CorrectionDelete_5_10 adds the unique key and the key to critmod).
CREATE TABLE ticketservice (
	no_ticketservice BIGINT NOT NULL PRIMARY KEY,
	no_critmod BIGINT NOT NULL,
	quarantaine SMALLINT NOT NULL DEFAULT 0
);
