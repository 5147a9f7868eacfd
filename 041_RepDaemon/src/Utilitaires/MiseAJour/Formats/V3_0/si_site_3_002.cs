/*
 * For si_site at version 3.002, runs V3.V3_0.si_site_3_002.sql as one progress unit inside a
 * transaction.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class si_site_3_002 : ConversionTable
    {
        protected override string Table => "si_site";
        protected override decimal Version => 3.002M;

        protected override bool DoTransaction() => true;
        /// <summary>
        /// The empty override means nothing at all happens in this step's cleanup, not even the
        /// base class behaviour.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        { }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V3.V3_0.si_site_3_002.sql");
            Progress.Done += 1;
        }
    }
}
