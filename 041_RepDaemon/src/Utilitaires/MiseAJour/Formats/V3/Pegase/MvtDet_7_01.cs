/*
 * Conversion step for mvtdet, tagged 7.01921, that adds two integer columns to mvtlig, runs a
 * script, and then rebuilds the row-level triggers iamvtlig on mvtlig and iamvtdet on mvtdet. The
 * columns are created before the script, and the triggers are rebuilt last.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtDet_7_01 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "mvtdet"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.01921M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLCreateColumn("mvtlig", "t_n_detail", "integer", "0", false, true);
            this.SQLCreateColumn("mvtlig", "t_n_maj", "integer", "0", false, true);
            this.ExecuteSQLScript(ConversionTraitment, "V7.V7_01.MvtDet_7_01.sql");
            // Dropping with IF EXISTS first lets this step run again on a base that already has
            // the trigger, without CREATE TRIGGER failing on a duplicate name.
            this.SQLExecute("DROP TRIGGER IF EXISTS iamvtlig ON mvtlig");
            // PostgreSQL needs the function iamvtlig() to exist when this runs. This trigger fires
            // after updates only, while the one on mvtdet also fires after inserts.
            this.SQLExecute(@"CREATE TRIGGER iamvtlig
                AFTER  UPDATE 
                ON mvtlig
                FOR EACH ROW
                EXECUTE PROCEDURE iamvtlig();");
            this.SQLExecute("DROP TRIGGER IF EXISTS iamvtdet ON mvtdet");
            this.SQLExecute(@"CREATE TRIGGER iamvtdet
                AFTER INSERT OR UPDATE 
                ON mvtdet
                FOR EACH ROW
                EXECUTE PROCEDURE iamvtdet();");
        }
    }
}
