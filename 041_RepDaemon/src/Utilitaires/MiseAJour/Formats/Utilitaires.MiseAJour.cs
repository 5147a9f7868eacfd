/*
 * Rebuilds detplan from scratch for version 1.00011. The existing table and all its rows are
 * dropped. The table is then recreated with nullable dimension keys for store, product hierarchy,
 * categories, levels and size, plus pairs of quantity and amount totals. Three of EntPlan_1_0's
 * collection statements on entplan are issued again. Then each dimension key gets an index
 * followed by a cascading foreign key, and every row is tied to its entplan header.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class DetPlan_1_0 : ConversionTable
    {
        protected override string Table { get { return "detplan"; } }
        protected override decimal Version { get { return (decimal)1.00011; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // DROP TABLE has no IF EXISTS here, and nothing is copied across, so every existing
            // detplan row is lost.
            SQLExecuteNoError("DROP TABLE detplan");
            // Only no_detplan, which is the primary key, and no_entplan are NOT NULL, so the
            // fourteen dimension keys may stay NULL. Eight integer quantities and eleven
            // numeric(14,2) amounts all default to 0, so inserts may leave them out.
            SQLExecuteNoError(
                "create table detplan\n" +
                "(\n" +
                "	no_detplan bigint not null,\n" +
                "	no_entplan bigint not null,\n" +
                "	no_rayon bigint,\n" +
                "	no_famille bigint,\n" +
                "	no_sous_famille bigint,\n" +
                "	no_marque bigint,\n" +
                "	no_magasin bigint,\n" +
                "	no_categorie1 bigint,\n" +
                "	no_categorie2 bigint,\n" +
                "	no_categorie3 bigint,\n" +
                "	no_categorie4 bigint,\n" +
                "	no_niveau1 bigint,\n" +
                "	no_niveau2 bigint,\n" +
                "	no_niveau3 bigint,\n" +
                "	no_niveau4 bigint,\n" +
                "	no_libtaille bigint,\n" +
                "	qtestodeb integer not null default 0,\n" +
                "	pastodeb numeric(14,2) not null default 0,\n" +
                "	qtestofin integer not null default 0,\n" +
                "	pastofin numeric(14,2) not null default 0,\n" +
                "	qtecde integer not null default 0,\n" +
                "	pacde numeric(14,2) not null default 0,\n" +
                "	qtevte integer not null default 0,\n" +
                "	pavte numeric(14,2) not null default 0,\n" +
                "	qtevts integer not null default 0,\n" +
                "	pavts numeric(14,2) not null default 0,\n" +
                "	qtesai integer not null default 0,\n" +
                "	pasai numeric(14,2) not null default 0,\n" +
                "	qteencours integer not null default 0,\n" +
                "	paencours numeric(14,2) not null default 0,\n" +
                "	qterestcde integer not null default 0,\n" +
                "	parestcde numeric(14,2) not null default 0,\n" +
                "	ca numeric(14,2) not null default 0,\n" +
                "	remise numeric(14,2) not null default 0,\n" +
                "	solde numeric(14,2) not null default 0,\n" +
                " primary key (no_detplan)\n" +
                ");");

            // These three statements act on entplan, not detplan, and repeat the collection
            // constraint, index and constraint that EntPlan_1_0 creates.
            SQLExecuteNoError("alter table entplan add CONSTRAINT entplan_no_collection_fkey foreign key (no_collection) references collection (no_collection) on update cascade on delete restrict;");
            SQLExecuteNoError("create index ix_collectionref_entplan_entplan on entplan (no_collectionref);");
            SQLExecuteNoError("alter table entplan add CONSTRAINT entplan_no_collectionref_fkey foreign key (no_collectionref) references collection (no_collection) on update cascade on delete restrict;");
            // From here each dimension key follows the same pattern: an index on the column, then
            // a foreign key to the table of the same name with cascading update and delete. For
            // example, deleting a marque row deletes every detplan row that points to it.
            SQLExecuteNoError("create index ix_sous_famille_detplan_detplan on detplan (no_sous_famille);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_sous_famille_fkey foreign key (no_sous_famille) references sous_famille (no_sous_famille) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_marque_detplan_detplan on detplan (no_marque);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_marque_fkey foreign key (no_marque) references marque (no_marque) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_magasin_detplan_detplan on detplan (no_magasin);");
            // Removing a magasin likewise removes its detplan rows. A NULL key references nothing,
            // so the constraint does not check it.
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_magasin_fkey foreign key (no_magasin) references magasin (no_magasin) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_categorie1_detplan_detplan on detplan (no_categorie1);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_categorie1_fkey foreign key (no_categorie1) references categorie1 (no_categorie1) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_categorie2_detplan_detplan on detplan (no_categorie2);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_categorie2_fkey foreign key (no_categorie2) references categorie2 (no_categorie2) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_categorie3_detplan__detplan on detplan (no_categorie3);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_categorie3_fkey foreign key (no_categorie3) references categorie3 (no_categorie3) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_categorie4_detplan_detplan on detplan (no_categorie4);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_categorie4_fkey foreign key (no_categorie4) references categorie4 (no_categorie4) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_niveau1_detplan_detplan on detplan (no_niveau1);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_niveau1_fkey foreign key (no_niveau1) references niveau1 (no_niveau1) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_niveau2_detplan_detplan on detplan (no_niveau2);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_niveau2_fkey foreign key (no_niveau2) references niveau2 (no_niveau2) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_niveau3_detplan_detplan on detplan (no_niveau3);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_niveau3_fkey foreign key (no_niveau3) references niveau3 (no_niveau3) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_niveau4_detplan__detplan on detplan (no_niveau4);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_niveau4_fkey foreign key (no_niveau4) references niveau4 (no_niveau4) on update cascade on delete cascade;");
            // entplan's collection keys use ON DELETE RESTRICT, but this header link cascades, so
            // deleting an entplan removes all of its detplan rows.
            SQLExecuteNoError("create index ix_entplan_detplan_detplan on detplan (no_entplan);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_entplan_fkey foreign key (no_entplan) references entplan (no_entplan) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_rayon_detplan_detplan on detplan (no_rayon);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_rayon_fkey foreign key (no_rayon) references rayon (no_rayon) on update cascade on delete cascade;");
            SQLExecuteNoError("create index ix_famille_detplan_detplan on detplan (no_famille);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_famille_fkey foreign key (no_famille) references famille (no_famille) on update cascade on delete cascade;");
            // no_libtaille is the last of the fourteen dimension keys to get its index and foreign
            // key.
            SQLExecuteNoError("create index ix_libtaille_detplan_detplan on detplan (no_libtaille);");
            SQLExecuteNoError("alter table detplan add CONSTRAINT detplan_no_libtaille_fkey foreign key (no_libtaille) references libtaille (no_libtaille) on update cascade on delete cascade;");

            Progress.Done++;
        }
    }
}
