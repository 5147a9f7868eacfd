/*
 * Resets the stored revision markers to zero at version 4.05: the FILE_REVISION and PARAM_REVISION
 * entries of internaldatas, and the revision of the definitions rows.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_05
{
    using TemplateObjet;

    internal class Definitions_4_05 : ConversionTable
    {
        protected override string Table { get { return "definitions"; } }
        protected override decimal Version { get { return 4.0500M; } }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // on met a jour pour provoquer une nouvelle verification. 
            SQLExecute(@"UPDATE internaldatas SET data_value = '0' WHERE data_name = 'FILE_REVISION';");
            SQLExecute(@"UPDATE internaldatas SET data_value = '0' WHERE data_name = 'PARAM_REVISION';");
            // There is no WHERE clause, so every definitions row gets revision 0, not only the
            // rows that changed.
            SQLExecute(@"UPDATE definitions SET revision = 0;");

            Progress.Done++;
        }
    }
}
