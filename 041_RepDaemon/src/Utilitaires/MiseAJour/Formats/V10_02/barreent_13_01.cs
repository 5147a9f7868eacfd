/*
 * Links barreent to profil. It adds a no_profil column, indexes it and makes it a foreign key to
 * profil.
 */
using RepGestionBase;
using System;
using RepCommon;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class barreent_13_01 : ConversionTable
    {
        protected override string Table => "barreent";

        protected override decimal Version => (decimal)13.0106;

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

            // The column must exist before the index and the foreign key below can refer to it.
            this.SQLCreateColumn("barreent", "no_profil", "bigint", null, false, true);

            // This index covers lookups and the cascaded updates or deletes coming from profil.
            this.SQLExecuteNoError("create index ix_barreent_profil_profil on barreent(no_profil)");
            // ON DELETE CASCADE removes barreent rows when their profil row is deleted. ON UPDATE
            // CASCADE rewrites no_profil when profil.no_profil changes.
            this.SQLExecuteNoError("alter table barreent add  foreign key(no_profil) references profil(no_profil) on update cascade on delete cascade");
        }
    }
}
