/*
 * Installs the PostgreSQL extensions pg_trgm, fuzzystrmatch and unaccent at version 4.0701, as one
 * progress step.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
    public class pg_trgm_4_07 : ConversionTable
    {
        protected override string Table { get { return "pg_trgm"; } }
        protected override decimal Version { get { return 4.0701M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // IF NOT EXISTS turns each statement into a no-op when the extension is already
            // installed, so a rerun changes nothing.
            SQLExecuteNoError("CREATE EXTENSION IF NOT EXISTS pg_trgm");

            SQLExecuteNoError("CREATE EXTENSION IF NOT EXISTS fuzzystrmatch;");

            SQLExecuteNoError("CREATE EXTENSION IF NOT EXISTS unaccent;");

            Progress.Done++;
        }
    }
}
