using System;
using Npgsql;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class param_referencier_1_2 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "param_referencier";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.20006; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // There is one unit per created table. The drops count toward the first unit.
            Progress.Todo = 10;

            // CASCADE also removes whatever depends on these tables, such as views or foreign keys
            // from other tables that reference them.
            SQLExecuteNoError("DROP TABLE ref_categorie1 CASCADE");
            SQLExecuteNoError("DROP TABLE ref_categorie2 CASCADE");
            SQLExecuteNoError("DROP TABLE ref_categorie3 CASCADE");
            SQLExecuteNoError("DROP TABLE ref_categorie4 CASCADE");
            SQLExecuteNoError("DROP TABLE ref_collection CASCADE");
            SQLExecuteNoError("DROP TABLE ref_magasin CASCADE");
            SQLExecuteNoError("DROP TABLE ref_marque CASCADE");
            SQLExecuteNoError("DROP TABLE ref_saison CASCADE");
            SQLExecuteNoError("DROP TABLE ref_sous_famille CASCADE");
            // param_referencier is dropped last, after the ref_ tables whose rows carry its
            // number.
            SQLExecuteNoError("DROP TABLE param_referencier CASCADE");

            // quarantaine is not null with default 0 here and on every ref_ table below.
            SQLExecuteNoError("create table param_referencier\n(\n\tno_param_referencier bigint not null,\n\tno_fournisseur bigint not null,\n\tlibelle varchar(50) not null,\n\tdonneexml text not null,\n   quarantaine integer not null default 0,\n primary key (no_param_referencier)\n);");
            // This index serves lookups of configurations by supplier.
            SQLExecuteNoError("create index ix_fournisseur_param_referencier_param_referencier on param_referencier (no_fournisseur);");
            // Deleting or renumbering a fournisseur cascades to its param_referencier rows.
            SQLExecuteNoError("alter table param_referencier add CONSTRAINT param_referencier_no_fournisseur_fkey foreign key (no_fournisseur) references fournisseur (no_fournisseur) on update cascade on delete cascade;");

            // The first unit covers the drops and the param_referencier table with its index and
            // foreign key.
            Progress.Done++;

            // Each ref_ table maps an external code, scoped to one param_referencier, to an
            // optional internal key. no_categorie1 may be null, and the code is char(50), so
            // shorter codes are stored space-padded.
            SQLExecuteNoError("create table ref_categorie1\n(\n\tno_ref_categorie1 bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_categorie1 char(50) not null,\n\tno_categorie1 bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_categorie1)\n);");
            // Uniqueness is per pair, so the same code_categorie1 may appear once for each
            // param_referencier but not twice within one.
            SQLExecuteNoError("create unique index k_ref_categorie1 on ref_categorie1 using btree (no_param_referencier,code_categorie1);");
            // The index on the internal key serves the cascade when categorie1 rows change and
            // lookups from a category back to its codes.
            SQLExecuteNoError("create index ix_categorie1_ref_categorie1_ref_categorie1 on ref_categorie1 (no_categorie1);");
            // With on delete cascade, deleting a categorie1 row deletes the mappings that point to
            // it. Mappings whose no_categorie1 is null are unaffected. On update cascade follows a
            // renumbered categorie1.
            SQLExecuteNoError("alter table ref_categorie1 add CONSTRAINT ref_categorie1_no_categorie1_fkey foreign key (no_categorie1) references categorie1 (no_categorie1) on update cascade on delete cascade;");

            Progress.Done++;

            // ref_categorie2 to ref_categorie4 repeat the ref_categorie1 layout, with their own
            // code and key columns and their own category table.
            SQLExecuteNoError("create table ref_categorie2\n(\n\tno_ref_categorie2 bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_categorie2 char(50) not null,\n\tno_categorie2 bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_categorie2)\n);");
            SQLExecuteNoError("create unique index k_ref_categorie2 on ref_categorie2 using btree (no_param_referencier,code_categorie2);");
            SQLExecuteNoError("create index ix_categorie2_ref_categorie2_ref_categorie2 on ref_categorie2 (no_categorie2);");
            SQLExecuteNoError("alter table ref_categorie2 add CONSTRAINT ref_categorie2_no_categorie2_fkey foreign key (no_categorie2) references categorie2 (no_categorie2) on update cascade on delete cascade;");

            Progress.Done++;

            SQLExecuteNoError("create table ref_categorie3\n(\n\tno_ref_categorie3 bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_categorie3 char(50) not null,\n\tno_categorie3 bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_categorie3)\n);");
            SQLExecuteNoError("create unique index k_ref_categorie3 on ref_categorie3 using btree (no_param_referencier,code_categorie3);");
            SQLExecuteNoError("create index ix_categorie3_ref_categorie3_ref_categorie3 on ref_categorie3 (no_categorie3);");
            SQLExecuteNoError("alter table ref_categorie3 add CONSTRAINT ref_categorie3_no_categorie3_fkey foreign key (no_categorie3) references categorie3 (no_categorie3) on update cascade on delete cascade;");

            Progress.Done++;

            SQLExecuteNoError("create table ref_categorie4\n(\n\tno_ref_categorie4 bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_categorie4 char(50) not null,\n\tno_categorie4 bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_categorie4)\n);");
            SQLExecuteNoError("create unique index k_ref_categorie4 on ref_categorie4 using btree (no_param_referencier,code_categorie4);");
            SQLExecuteNoError("create index ix_categorie4_ref_categorie4_ref_categorie4 on ref_categorie4 (no_categorie4);");
            SQLExecuteNoError("alter table ref_categorie4 add CONSTRAINT ref_categorie4_no_categorie4_fkey foreign key (no_categorie4) references categorie4 (no_categorie4) on update cascade on delete cascade;");

            // All four category tables now exist. The same four statements follow for collection,
            // magasin, marque, saison and sous_famille, each closed by one Done increment.
            Progress.Done++;

            // create table
            SQLExecuteNoError("create table ref_collection\n(\n\tno_ref_collection bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_collection char(50) not null,\n\tno_collection bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_collection)\n);");
            // create unique index
            SQLExecuteNoError("create unique index k_ref_collection on ref_collection using btree (no_param_referencier,code_collection);");
            // create index
            SQLExecuteNoError("create index ix_collection_ref_collection_ref_collection on ref_collection (no_collection);");
            // alter table :  create foreign key
            SQLExecuteNoError("alter table ref_collection add CONSTRAINT ref_collection_no_collection_fkey foreign key (no_collection) references collection (no_collection) on update cascade on delete cascade;");

            Progress.Done++;

            // create table
            SQLExecuteNoError("create table ref_magasin\n(\n\tno_ref_magasin bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_magasin char(50) not null,\n\tno_magasin bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_magasin)\n);");
            // create unique index
            SQLExecuteNoError("create unique index k_ref_magasin on ref_magasin using btree (no_param_referencier,code_magasin);");
            // create index
            SQLExecuteNoError("create index ix_magasin_ref_magasin_ref_magasin on ref_magasin (no_magasin);");
            // alter table :  create foreign key
            SQLExecuteNoError("alter table ref_magasin add CONSTRAINT ref_magasin_no_magasin_fkey foreign key (no_magasin) references magasin (no_magasin) on update cascade on delete cascade;");

            Progress.Done++;

            // create table
            SQLExecuteNoError("create table ref_marque\n(\n\tno_ref_marque bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_marque char(50) not null,\n\tno_marque bigint,\n   quarantaine integer not null default 0,\n   primary key (no_ref_marque)\n);");
            // create unique index
            SQLExecuteNoError("create unique index k_ref_marque on ref_marque using btree (no_param_referencier,code_marque);");
            // create index
            SQLExecuteNoError("create index ix_saision_ref_marque_ref_marque on ref_marque (no_marque);");
            // alter table :  create foreign key
            SQLExecuteNoError("alter table ref_marque add CONSTRAINT ref_marque_no_marque_fkey foreign key (no_marque) references marque (no_marque) on update cascade on delete cascade;");

            Progress.Done++;

            // create table
            SQLExecuteNoError("create table ref_saison\n(\n\tno_ref_saison bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_saison char(50) not null,\n\tno_saison bigint,\n   quarantaine integer not null default 0,\n   primary key (no_ref_saison)\n);");
            // create unique index
            SQLExecuteNoError("create unique index k_ref_saison on ref_saison using btree (no_param_referencier,code_saison);");
            // create index
            SQLExecuteNoError("create index ix_saision_ref_saison_ref_saison on ref_saison (no_saison);");
            // alter table :  create foreign key
            SQLExecuteNoError("alter table ref_saison add CONSTRAINT ref_saison_no_saison_fkey foreign key (no_saison) references saison (no_saison) on update cascade on delete cascade;");

            Progress.Done++;

            // create table
            SQLExecuteNoError("create table ref_sous_famille\n(\n\tno_ref_sous_famille bigint not null,\n\tno_param_referencier bigint not null,\n\tcode_sous_famille char(50) not null,\n\tno_sous_famille bigint,\n   quarantaine integer not null default 0,\n primary key (no_ref_sous_famille)\n);");
            // create unique index
            SQLExecuteNoError("create unique index k_ref_rfs on ref_sous_famille using btree (no_param_referencier,code_sous_famille);");
            // create index
            SQLExecuteNoError("create index ix_saision_ref_sous_famille_ref_sous_famille on ref_sous_famille (no_sous_famille);");
            // alter table :  create foreign key
            SQLExecuteNoError("alter table ref_sous_famille add CONSTRAINT ref_sous_famille_no_sous_famille_fkey foreign key (no_sous_famille) references sous_famille (no_sous_famille) on update cascade on delete cascade;");

            Progress.Done++;
            // Fin du script
        }
    }
}
