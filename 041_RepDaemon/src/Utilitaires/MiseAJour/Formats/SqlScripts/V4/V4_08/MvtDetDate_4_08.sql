-- Movement detail quantities by value date: MvtDetDate_4_08_1 adds qt_mvtcde and qt_a and fills
-- them from mvtdet by no_mvtdet, datevaleur and qt_mvt.
CREATE TABLE mvtdetdate (no_mvtdetdate BIGINT NOT NULL PRIMARY KEY, no_mvtdet BIGINT NOT NULL, datevaleur DATE, qt_mvt INTEGER NOT NULL DEFAULT 0);
