-- The service-ticket settings per model variant and their follow-ups (TicletService_6_062 then
-- makes ts_params.no_critmod mandatory and adds ts_suivis.no_detvte).
CREATE TABLE ts_params (no_ts_params BIGINT NOT NULL PRIMARY KEY, no_critmod BIGINT);
CREATE TABLE ts_suivis (no_ts_suivis BIGINT NOT NULL PRIMARY KEY);
