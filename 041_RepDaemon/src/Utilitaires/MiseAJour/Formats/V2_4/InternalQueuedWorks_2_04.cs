/*
 * Creates the internalqueuedworks table at version 2.0401 in one statement and reports one unit of
 * progress.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class InternalQueuedWorks_2_04 : ConversionTable
    {
        protected override string Table => "internalqueuedworks";
        protected override decimal Version => 2.0401M;

        protected override bool DoTransaction() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // BIGSERIAL numbers each row automatically. error_dump defaults to an empty string and
            // state to 0, so an insert must supply only title and job; created and started may
            // stay null.
            SQLExecuteNoError(@"CREATE TABLE internalqueuedworks(no_internalqueuedworks BIGSERIAL NOT NULL, title VARCHAR NOT NULL, created TIMESTAMP, started TIMESTAMP, job TEXT NOT NULL, error_dump TEXT NOT NULL DEFAULT '', state INT NOT NULL DEFAULT 0, CONSTRAINT internalqueuedworks_pkey PRIMARY KEY(no_internalqueuedworks) )");
            Progress.Done += 1;
        }
    }
}
