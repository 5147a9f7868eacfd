-- Receptions through store movements (MvtRec_4_05's clean-up drops the table;
-- CorrectionDelete_5_10 adds its keys to mvtent, entmvt and magasin).
CREATE TABLE mvtrec (no_mvtrec BIGINT NOT NULL PRIMARY KEY, no_mvtent BIGINT NOT NULL, no_entmvt BIGINT, no_magasin BIGINT);
