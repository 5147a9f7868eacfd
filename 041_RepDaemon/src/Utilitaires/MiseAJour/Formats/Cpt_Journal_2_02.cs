/*
 * Prepares cpt_journal for version 2.02 by making no_societe nullable and linking each journal to
 * a magasin through a new indexed no_magasin column, as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Cpt_Journal_2_02 : ConversionTable
    {
        protected override string Table { get { return "cpt_journal"; } }
        protected override decimal Version { get { return 2.02000M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE cpt_journal ALTER COLUMN no_societe DROP NOT NULL;");

            // ajout du no_magasin en bdd et en relation dans cpt_journal
            SQLExecute("ALTER TABLE cpt_journal ADD COLUMN no_magasin tno_lien;");
            // The column must exist before this index and the following foreign key; with ON
            // DELETE CASCADE, deleting a magasin deletes its journals.
            SQLExecute("create index ix_magasin_cpt_journal_cpt_journal on cpt_journal (no_magasin);");
            SQLExecute("alter table cpt_journal add CONSTRAINT cpt_journal_no_magasin_fkey foreign key (no_magasin) references magasin (no_magasin) on update cascade on delete cascade;");

            Progress.Done++;
        }
    }
}
