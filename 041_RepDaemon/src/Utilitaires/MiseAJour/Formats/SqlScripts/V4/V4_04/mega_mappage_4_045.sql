-- Code mappings to outside sites: maps by name (prestashop_5_04 renames them), their categories
-- and items (the keys and the unique item per category come from CorrectionDelete_5_10).
CREATE TABLE mega_mappage_map (no_mega_mappage_map BIGINT NOT NULL PRIMARY KEY, nom VARCHAR(255) NOT NULL DEFAULT '');
CREATE TABLE mega_mappage_category (no_mega_mappage_category BIGINT NOT NULL PRIMARY KEY, no_mega_mappage_map BIGINT NOT NULL);
CREATE TABLE mega_mappage_item (no_mega_mappage_item BIGINT NOT NULL PRIMARY KEY, no_mega_mappage_category BIGINT NOT NULL, no_interne BIGINT);
