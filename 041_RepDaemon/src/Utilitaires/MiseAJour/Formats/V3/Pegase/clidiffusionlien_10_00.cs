/*
 * Adds two btree indexes to clidiffusionlien, one on no_membre and one on no_clidiffusion.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class clidiffusionlien_10_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "clidiffusionlien"; }
        }

        protected override decimal Version
        {
            get { return 10.001m; }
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

            // CREATE INDEX without IF NOT EXISTS raises an error when the index is already there,
            // so on a rerun each of these statements fails inside SQLExecuteNoError.
            SQLExecuteNoError("CREATE INDEX ix_clidiffusionlien_membre_membre ON clidiffusionlien USING btree(no_membre ASC NULLS LAST);");
            SQLExecuteNoError("CREATE INDEX ix_clidiffusionlien_clidiffusion_clidiffusion ON clidiffusionlien USING btree(no_clidiffusion ASC NULLS LAST);");
        }
    }
}
