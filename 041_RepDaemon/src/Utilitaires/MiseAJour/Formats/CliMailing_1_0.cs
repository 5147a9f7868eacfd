/*
 * Links climailing to bon at version 1.00001. It adds a no_bon column of type tno_lien, indexes it
 * and adds a foreign key to bon.no_bon.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class CliMailing_1_0 : ConversionTable
    {
        protected override string Table
        {
            get { return "climailing"; }
        }

        protected override decimal Version
        {
            get { return 1.00001M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column must exist before the index and the constraint that refer to it.
            SQLExecuteNoError("ALTER TABLE climailing ADD COLUMN no_bon tno_lien;");
            SQLExecuteNoError("create index ix_bon_climailing_climailing on climailing (no_bon);");
            // The key copies changes to bon.no_bon into climailing and sets no_bon to null when
            // the bon row is deleted.
            SQLExecuteNoError("alter table climailing add CONSTRAINT climailing_no_bon_fkey foreign key (no_bon) references bon (no_bon) on update cascade on delete set null;");
            
            Progress.Done++;
        }


    }


}
