/*
 * Moves store priorities out of magasin into a new table, priomagasin, which holds one emitter
 * priority and one receiver priority for each pair of profile and store. The old priority columns
 * are dropped first, so the values they held are not carried over.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Magasin_1_5 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 9;
            base.SQLExecuteNoError("ALTER TABLE magasin DROP COLUMN priorite_emetteur;");
            base.SQLExecuteNoError("ALTER TABLE magasin DROP COLUMN priorite_recepteur;");
            base.SQLExecuteNoError("create table priomagasin\n(no_priomagasin bigint not null unique,\nno_profil bigint not null,\nno_magasin bigint not null,\nprioemetteur integer default 0,\npriorecepteur integer default 0,\nprimary key (no_priomagasin)\n);");
            base.SQLExecuteNoError("alter table priomagasin add unique (no_priomagasin);");
            // The pair key allows one row per profil and magasin, and a second row for the same
            // pair is rejected.
            base.SQLExecuteNoError("alter table priomagasin add constraint priomagasin_no_profil_no_magasin_key unique ( no_profil, no_magasin)");
            base.SQLExecuteNoError("create index ix_magasin_priomagasin_priomagasin on priomagasin (no_magasin);");
            // RESTRICT on both keys means a magasin or profil still referenced here cannot be
            // deleted or have its number changed. Each key gets an index created just before its
            // constraint.
            base.SQLExecuteNoError("alter table priomagasin add  foreign key (no_magasin) references magasin (no_magasin) on update restrict on delete restrict;");
            base.SQLExecuteNoError("create index ix_profil_priomagasin_priomagasin on priomagasin (no_profil);");
            base.SQLExecuteNoError("alter table priomagasin add  foreign key (no_profil) references profil (no_profil) on update restrict on delete restrict;");
            Progress.Done++;
        }

        protected override string Table =>
            "magasin";

        protected override decimal Version =>
            1.05005M;
    }
}
