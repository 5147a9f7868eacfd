-- Article_8_02's clean-up drops articletaille and the no_articletaille / no_dispotaille columns
-- of critcode, article, lotcomposanttaille and lottaille. Of these only article.no_dispotaille is
-- read (label printing, 017 EltronBon); nothing shows the others.
ALTER TABLE article ADD COLUMN IF NOT EXISTS no_dispotaille BIGINT;
