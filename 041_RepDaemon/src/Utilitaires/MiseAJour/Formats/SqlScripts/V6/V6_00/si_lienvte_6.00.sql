-- The links between web orders and sales (the step names si_lienvte); what they hold is not shown.
CREATE TABLE si_lienvte (no_si_lienvte BIGINT NOT NULL PRIMARY KEY);
