-- The touch keyboards (the table CorrectionDelete_5_10 gives its key); what they hold is not
-- shown.
CREATE TABLE clavierstactile (no_clavierstactile BIGINT NOT NULL PRIMARY KEY);
