/*
 * Recreates the tables planguelte and palierguelte from scratch, linking each palierguelte row to
 * one planguelte row through no_planguelte. Any rows the old tables held are discarded by the
 * drops.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;
    using System.Text;

    internal class PlanGueltes_1_9 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 6;
            // CASCADE also drops objects that depend on the old table, such as foreign keys that
            // point at it.
            base.SQLExecuteNoError("drop table planguelte CASCADE;");
            // The statement is built piece by piece, and the only separators are the commas inside
            // each piece, so the result is one line of SQL. In the new table, libelle must be
            // unique and datefin may be NULL.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("create table planguelte");
            stringBuilder.Append("(no_planguelte bigint not null,");
            stringBuilder.Append("libelle varchar(50) not null unique,");
            stringBuilder.Append("datedebut date not null,");
            stringBuilder.Append("datefin date,");
            stringBuilder.Append("filtre text not null,");
            stringBuilder.Append("typedeclencheur integer not null default 0,");
            stringBuilder.Append("typegain integer not null default 0,");
            stringBuilder.Append("quarantaine integer not null default 0,");
            stringBuilder.Append("primary key (no_planguelte))");
            base.SQLExecuteNoError(stringBuilder.ToString());
            base.SQLExecuteNoError("drop table palierguelte CASCADE");
            stringBuilder = new StringBuilder();
            stringBuilder.Append("create table palierguelte");
            stringBuilder.Append("(no_palierguelte bigint not null,");
            stringBuilder.Append("no_planguelte bigint not null,");
            stringBuilder.Append("valeur integer not null default 0,");
            stringBuilder.Append("gain numeric not null,");
            stringBuilder.Append("primary key (no_palierguelte))");
            base.SQLExecuteNoError(stringBuilder.ToString());
            base.SQLExecuteNoError("create index ix_planguelte_palierguelte_palierguelte on palierguelte (no_planguelte);");
            // ON DELETE CASCADE removes a plan's palierguelte rows along with the plan, and ON
            // UPDATE CASCADE carries a changed no_planguelte into them. The index on no_planguelte
            // serves these lookups.
            base.SQLExecuteNoError("alter table palierguelte add  foreign key (no_planguelte) references planguelte (no_planguelte) on update cascade on delete cascade;");
            Progress.Done++;
        }

        protected override string Table =>
            "planguelte";

        protected override decimal Version =>
            1.09002M;
    }
}
