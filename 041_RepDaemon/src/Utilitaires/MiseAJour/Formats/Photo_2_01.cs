/*
 * Merges duplicate photo rows at version 2.0101. After the Photo_2_01 script it reads every photo
 * sorted by md5 and size, groups neighbouring rows that share a non-empty md5 and a non-zero size,
 * and keeps the first no_photo of each group. Each duplicate gets a mappage row, its
 * listesequencephoto entries are moved to the kept photo, and then it is deleted. A unique index
 * on (md5, size) is created last.
 */
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Photo_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "photo";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0101M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// One group of identical photos: No_Photo is the row kept, and Photos holds the duplicates
        /// to merge into it.
        /// </summary>
        private class _Info
        {
            public string No_Photo;
            public List<string> Photos = new List<string>();
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.Photo_2_01.sql", false);

            List<_Info> infos = new List<_Info>();

            // Sorting by md5 and then size puts identical photos next to each other, which the
            // single-pass grouping below relies on.
            SQLDirectReader reader = new SQLDirectReader(this._SqlConnection, "SELECT md5, size, no_photo FROM photo ORDER BY md5, size");

            reader.DatasTraitment += (Reader, SqlDataResult) =>
            {
                string md5 = "";
                Int32 size = 0;
                _Info info = null;

                while (SqlDataResult.DataReader.Read())
                {
                    string cmd5 = SqlDataResult.DataReader.GetString(0);
                    Int32 csize = SqlDataResult.DataReader.GetInt32(1);

                    // A new group starts on the first row, when md5 or size changes, or when md5
                    // is empty or size is 0, so such rows never merge. For example, (a,10,p1),
                    // (a,10,p2), (b,10,p3) gives p1 with [p2] and p3 with [].
                    if (info == null || cmd5 != md5 || csize != size || cmd5 == "" || csize == 0)
                    {
                        info = new _Info();
                        info.No_Photo = SqlDataResult.DataReader.GetString(2);
                        infos.Add(info);
                    }
                    else
                    {
                        info.Photos.Add(SqlDataResult.DataReader.GetString(2));
                    }

                    md5 = cmd5;
                    size = csize;
                }
            };

            reader.Execute(ConversionTraitment, new object[] { });

            // The primary key is rebuilt as (no_photo, no_sequencephoto, index) before any
            // no_photo values are repointed.
            this.SQLExecute("ALTER TABLE listesequencephoto DROP CONSTRAINT listesequencephoto_pkey;");
            this.SQLExecute("ALTER TABLE listesequencephoto ADD CONSTRAINT listesequencephoto_pkey PRIMARY KEY(no_photo, no_sequencephoto, index);");

            foreach (_Info info in infos)
            {
                if (info.Photos.Count > 0)
                {
                    foreach (string noPhoto in info.Photos)
                    {
                        // The mapping row and the repointing go through SQLExecuteNoError, while
                        // the delete of the duplicate uses SQLExecute.
                        this.SQLExecuteNoError(String.Format("INSERT INTO mappage (nomtable, vno_interne, rno_interne) VALUES('photo', {0}, {1})", noPhoto, info.No_Photo));
                        this.SQLExecuteNoError(String.Format("UPDATE listesequencephoto SET no_photo = '{1}' WHERE no_photo = '{0}'", noPhoto, info.No_Photo));
                        this.SQLExecute(String.Format("DELETE FROM photo WHERE no_photo = '{0}'", noPhoto));
                    }
                }
            }

            // The index is created after the duplicates are deleted. Rows with an empty md5 or a
            // size of 0 fall outside it, the same rows the grouping never merged.
            this.SQLExecute("create unique index k_md5_size on photo using btree (md5,size) where md5 <> '' and size <> 0;");

            Progress.Done++;
        }
    }
}
