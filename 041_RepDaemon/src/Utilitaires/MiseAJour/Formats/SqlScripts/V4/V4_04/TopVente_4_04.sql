-- Best-seller lists (TopVente_4_04's clean-up drops both tables; CorrectionDelete_5_10 adds the
-- key from topvente to topventeent).
CREATE TABLE topventeent (no_topventeent BIGINT NOT NULL PRIMARY KEY);
CREATE TABLE topvente (no_topvente BIGINT NOT NULL PRIMARY KEY, no_topventeent BIGINT NOT NULL);
