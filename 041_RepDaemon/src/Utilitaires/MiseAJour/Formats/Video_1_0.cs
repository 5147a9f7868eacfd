/*
 * Drops and recreates the video and video_category tables, indexes video by category and links the
 * two with a foreign key. video is dropped before video_category and created after it, and the
 * constraint is added only once both tables exist. Rows held before are not carried over.
 */
using System;
using Npgsql;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Video_1_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "video";
            }
        }

        protected override decimal Version
        {
            get { return (decimal)1.0006; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLExecuteNoError("drop table video");
            SQLExecuteNoError("drop table video_category");

            // Création des tables sans les current_timestamp
            SQLExecuteNoError("create table video_category (no_video_category bigint not null,\tlibelle varchar not null unique, primary key (no_video_category))");
            // filename and libelle must each be unique. datecreation falls back to a fixed literal
            // date.
            SQLExecuteNoError("create table video (no_video bigint not null, filename varchar not null unique, datecreation date not null default '01-01-2001', libelle varchar not null unique, description text not null,\tduree integer, niveau char(20),\tkeywords text, no_video_category bigint not null, primary key (no_video))");
            SQLExecuteNoError("create index ix_video_cat_video_video on video (no_video_category)");
            // Restrict on update and delete means a category still used by a video can be neither
            // deleted nor renumbered.
            SQLExecuteNoError("alter table video add CONSTRAINT video_category_no_video_category_key foreign key (no_video_category) references video_category (no_video_category) on update restrict on delete restrict");
        }
    }
}
