/*
 * Recreates priofournisseur with one priority value for each pair of profile and supplier, plus
 * foreign keys to profil and fournisseur. The table is dropped without CASCADE, and its old rows
 * are not kept.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class PrioFournisseur_1_5 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 7;
            base.SQLExecuteNoError("drop table priofournisseur");
            base.SQLExecuteNoError("create table priofournisseur\n(no_priofournisseur bigint not null,\nno_profil bigint not null,\nno_fournisseur bigint not null,\npriorite integer default 0,\nprimary key (no_priofournisseur)\n);");
            base.SQLExecuteNoError("alter table priofournisseur add unique (no_priofournisseur);");
            // The pair key rejects a second row for the same profil and fournisseur, while
            // no_priofournisseur stays the primary key.
            base.SQLExecuteNoError("alter table priofournisseur add constraint priofournisseur_no_profil_no_fournisseur_key unique ( no_profil, no_fournisseur)");
            base.SQLExecuteNoError("create index ix_profil_priofournisseur_priofournisseur on priofournisseur (no_profil);");
            // RESTRICT means a profil or fournisseur still referenced here cannot be deleted or
            // renumbered. Each key gets an index created just before its constraint.
            base.SQLExecuteNoError("alter table priofournisseur add  foreign key (no_profil) references profil (no_profil) on update restrict on delete restrict;");
            base.SQLExecuteNoError("create index ix_fournisseur_priofournisseur_priofournisseur on priofournisseur (no_fournisseur);");
            base.SQLExecuteNoError("alter table priofournisseur add  foreign key (no_fournisseur) references fournisseur (no_fournisseur) on update restrict on delete restrict;");
            Progress.Done++;
        }

        protected override string Table =>
            "priofournisseur";

        protected override decimal Version =>
            1.05005M;
    }
}
