-- Modele__7_04 runs it, and Purge_8_02 again right after dropping modcrit: the label copies of
-- modcrit (Trigger_ModCrit_1_4.sql) are no longer kept, so their triggers go with their functions.
DROP FUNCTION IF EXISTS imodcritcategorie() CASCADE;
DROP FUNCTION IF EXISTS imodcritniveau() CASCADE;
