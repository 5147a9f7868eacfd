/*
 * Reported under table tfs at version 2.0700. It recreates two foreign keys and one trigger and
 * runs V2.V2_7.TFS_2_07.sql between them, as one progress unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_7
{
    class TFS_2_07 : ConversionTable
    {
        protected override string Table
        {
            get { return "tfs"; }
        }

        protected override decimal Version
        {
            get { return 2.0700M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Each drop comes before a create of the same name, which would otherwise fail because
            // the name already exists. With ON DELETE CASCADE, deleting an entmvt row also deletes
            // its invent rows.
            SQLExecuteNoError("ALTER TABLE invent DROP CONSTRAINT invent_no_entmvt_fkey;");
            SQLExecute("ALTER TABLE invent ADD CONSTRAINT invent_no_entmvt_fkey FOREIGN KEY (no_entmvt) REFERENCES entmvt (no_entmvt) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE;");
            SQLExecuteNoError("DROP TRIGGER iinvcode ON invcode;");
            // The function iinvcode() must already exist here, since the script runs only
            // afterwards.
            SQLExecute("CREATE TRIGGER iinvcode AFTER INSERT OR UPDATE ON invcode FOR EACH ROW EXECUTE PROCEDURE iinvcode();");
            ExecuteSQLScript(ConversionTraitment, "V2.V2_7.TFS_2_07.sql");
            SQLExecuteNoError("ALTER TABLE critmod DROP CONSTRAINT critmod_no_sequencephoto_fkey;");
            // ADD CONSTRAINT checks existing rows. ON DELETE SET NULL sets no_sequencephoto to
            // NULL in critmod rows whose sequencephoto row is deleted.
            SQLExecute("ALTER TABLE critmod ADD CONSTRAINT critmod_no_sequencephoto_fkey FOREIGN KEY (no_sequencephoto) REFERENCES sequencephoto (no_sequencephoto) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL;");
            Progress.Done++;
        }
    }
}
