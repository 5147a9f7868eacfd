using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    /// <summary>
    /// Step that drops the ah_ and anta_ tables, and the membre column that points to
    /// anta_provenance.
    /// </summary>
    class Antares_2_03 : ConversionTable
    {
        protected override string Table { get { return "anta"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The membre column is dropped first so that no link to anta_provenance is left when
            // that table is dropped.
            SQLExecuteNoError("ALTER TABLE membre DROP COLUMN no_anta_provenance");
            // Each drop runs on its own, so tables already gone at this point still let the later
            // drops run.
            SQLExecuteNoError("DROP TABLE ah_docs");
            SQLExecuteNoError("DROP TABLE ah_icdts_interv");
            SQLExecuteNoError("DROP TABLE ah_surveillances");
            SQLExecuteNoError("DROP TABLE ah_icdts");
            SQLExecuteNoError("DROP TABLE ah_categorie");
            SQLExecuteNoError("DROP TABLE ah_docs_categorie");
            SQLExecuteNoError("DROP TABLE ah_interv");
            SQLExecuteNoError("DROP TABLE ah_kb_notes");
            SQLExecuteNoError("DROP TABLE ah_kb");
            SQLExecuteNoError("DROP TABLE ah_solution");
            SQLExecuteNoError("DROP TABLE ah_tasks");
            SQLExecuteNoError("DROP TABLE anta_chrono");
            SQLExecuteNoError("DROP TABLE anta_provenance");
            SQLExecuteNoError("DROP TABLE anta_rdv");

            Progress.Done++;
        }
    }
}
