/*
 * Links barreent to membre through a new no_membre column with an index and a cascading foreign
 * key. The same step also adds a traite2 column to task.
 */
using RepGestionBase.Replication;
using RepGestionBase;
using RepMetier;
using System;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class barreent_13_03 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)13.0301;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Created first, so the index and the constraint that follow can reference it.
            this.SQLCreateColumn("barreent", "no_membre", "bigint", null, false, true);

            this.SQLExecuteNoError("create index ix_barreent_membre_membre on barreent(no_membre)");
            // Deleting a membre also deletes the barreent rows that point to it. Changing
            // membre.no_membre updates them.
            this.SQLExecuteNoError("alter table barreent add  foreign key(no_membre) references membre(no_membre) on update cascade on delete cascade");

            // This column belongs to the task table, not barreent, even though the class targets
            // barreent.
            SQLCreateColumn("task", "traite2", "boolean", null, false, true);
        }
    }
}
