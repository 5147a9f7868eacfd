/*
 * Migration step for rep_replicateur at version 8.011 that installs a BEFORE UPDATE row trigger,
 * created after the function it calls.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class rep_replicateur_8_01 : ConversionTable
    {
        protected override string Table =>
            "rep_replicateur";

        protected override decimal Version =>
            8.011m;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // When quarantaine goes from 0 to any other value, the row's synchro_a_faire is
            // cleared and bit 4 is set in action: action 1 becomes 5 and action 6 stays 6. Updates
            // where quarantaine was already non-zero leave both fields alone.
            SQLExecute("CREATE OR REPLACE FUNCTION irepquarantaine() RETURNS trigger AS $BODY$ BEGIN IF (old.quarantaine = 0 AND new.quarantaine <> 0) THEN new.synchro_a_faire = NULL; new.action = new.action | 4; END IF; RETURN new; END $BODY$ LANGUAGE plpgsql VOLATILE;");
            SQLExecute("CREATE TRIGGER tgrep_replicateur_quarantaine BEFORE UPDATE ON rep_replicateur FOR EACH ROW EXECUTE PROCEDURE irepquarantaine();");        }
    }
}
