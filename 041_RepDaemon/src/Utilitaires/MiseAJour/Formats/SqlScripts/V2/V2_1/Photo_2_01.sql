-- Photos at 2.0101 (Photo_2_01, which then merges duplicate photos itself): a photo can be put in
-- quarantine (the media API and the photo sequences read photo.quarantaine).
ALTER TABLE photo ADD COLUMN quarantaine INTEGER NOT NULL DEFAULT 0;
