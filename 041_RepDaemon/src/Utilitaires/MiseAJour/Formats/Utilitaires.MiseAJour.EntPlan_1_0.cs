/*
 * Adds a btree index on operations over (chainemaj, controlid). It then rebuilds the rep_sync
 * foreign key to rep_replicateur so that updates and deletes cascade.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Operations_1_ : ConversionTable
    {
        protected override string Table { get { return "operations"; } }
        protected override decimal Version { get { return (decimal)1.00002; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("create index k_chaine_id on operations using btree (chainemaj,controlid);");
            // The old constraint is dropped first because the new one reuses its name. Afterwards,
            // deleting a rep_replicateur row also deletes its rep_sync rows.
            SQLExecuteNoError("alter table rep_sync drop constraint rep_sync_no_rep_replicateur_fkey");
            SQLExecuteNoError("alter table rep_sync add constraint rep_sync_no_rep_replicateur_fkey FOREIGN KEY (no_rep_replicateur) REFERENCES rep_replicateur (no_rep_replicateur) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE");
            Progress.Done++;
        }
    }
}
