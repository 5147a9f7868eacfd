/*
 * Creates the entplan table for version 1.00002, then indexes and constrains its two references to
 * collection, all as one progress step.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class EntPlan_1_0 : ConversionTable
    {
        protected override string Table { get { return "entplan"; } }
        protected override decimal Version { get { return (decimal)1.00002; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // libelle, filtrexml and the two collection keys have no default, so every insert must
            // supply them. niveaudetail, niveausaisie, maj and quarantaine default to 0.
            SQLExecuteNoError(
                "create table entplan\n" +
                "(\n" +
                "	no_entplan bigint not null,\n" +
                "	no_collection bigint not null,\n" +
                "	no_collectionref bigint not null,\n" +
                "	libelle varchar(50) not null,\n" +
                "	filtrexml text not null,\n" +
                "	niveaudetail integer not null default 0,\n" +
                "	niveausaisie integer not null default 0,\n" +
                "	maj integer not null default 0,\n" +
                "	quarantaine integer not null default 0,\n" +
                " primary key (no_entplan)\n" +
                ");");

            SQLExecuteNoError("create index ix_collection_entplan_entplan on entplan (no_collection);");
            // Because of ON DELETE RESTRICT, a collection cannot be deleted while any entplan
            // points to it. A change to its key still cascades into entplan.
            SQLExecuteNoError("alter table entplan add CONSTRAINT entplan_no_collection_fkey foreign key (no_collection) references collection (no_collection) on update cascade on delete restrict;");

            // The same collection table is referenced a second time, so this key gets its own
            // index and its own constraint name.
            SQLExecuteNoError("create index ix_collectionref_entplan_entplan on entplan (no_collectionref);");
            SQLExecuteNoError("alter table entplan add CONSTRAINT entplan_no_collectionref_fkey foreign key (no_collectionref) references collection (no_collection) on update cascade on delete restrict;");

            Progress.Done++;
        }
    }
}
