-- Orders received through store movements (MvtCde_4_05's clean-up drops the table;
-- CorrectionDelete_5_10 adds its keys to mvtent, entcde and magasin).
CREATE TABLE mvtcde (no_mvtcde BIGINT NOT NULL PRIMARY KEY, no_mvtent BIGINT NOT NULL, no_entcde BIGINT, no_magasin BIGINT, no_magasinrec BIGINT);
