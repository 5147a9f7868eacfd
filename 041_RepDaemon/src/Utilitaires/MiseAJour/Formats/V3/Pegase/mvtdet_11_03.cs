/*
 * Runs the V8_06 mvtdet script, passing true as the extra argument, then ensures an index on
 * detmvt.no_detcde.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class mvtdet_11_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtdet"; }
        }

        protected override decimal Version
        {
            get { return 11.0301m; }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V8.V8_06.mvtdet_8_06.sql", true);

            // The index is on detmvt, not mvtdet; IF NOT EXISTS keeps this from failing when an
            // index of that name exists.
            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_detcde_detmvt_detmvt
    ON public.detmvt USING btree
    (no_detcde ASC NULLS LAST);");
        }
    }
}
