-- clidiffusionlien_8_06's clean-up drops the trigger pmajclidiffusionlien that keeps
-- clidiffusionlien.t_lastmaj (see t_lastmaj_8_02.sql); it comes back here.
DROP TRIGGER IF EXISTS pmajclidiffusionlien ON clidiffusionlien;
CREATE TRIGGER pmajclidiffusionlien BEFORE INSERT OR UPDATE ON clidiffusionlien FOR EACH ROW EXECUTE PROCEDURE pmajt_lastmaj();
