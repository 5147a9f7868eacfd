/*
 * Removes duplicate remiseaveugle rows so that (no_entvte, no_reglement) can be made unique. Each
 * pass finds every key pair with more than one row, deletes the row with the highest
 * no_remiseaveugle in each group, and records in mappage that the deleted number maps to the
 * lowest one. Passes repeat until no duplicates remain, and then the UNIQUE constraint is added.
 * _ReadQuery and _InsertMappage prevent the mappage insert from repeating a row already stored.
 */
using System;
using System.Text;
using System.Collections.Generic;
using RepGestionSQL;
using TemplateObjet;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class Remiseaveugle_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "remiseaveugle"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0700M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Groups whose MAX and MIN differ are those with two or more rows. Rows that share
            // NULL in a key column also fall into one group.
            StringBuilder QueryToDelete = new StringBuilder();
            QueryToDelete.Append("SELECT MAX(no_remiseaveugle), MIN(no_remiseaveugle) ");
            QueryToDelete.Append("FROM remiseaveugle ");
            QueryToDelete.Append("GROUP BY no_entvte, no_reglement ");
            QueryToDelete.Append("HAVING MAX(no_remiseaveugle) <> MIN(no_remiseaveugle) ");

            // Declared outside the loop because the while condition reads it after each pass;
            // listmin is rebuilt inside.
            List<String> listmax = new List<string>();
            do
            {
                listmax.Clear();
                List<String> listmin = new List<string>();
                SQLDirectReader sql = new SQLDirectReader(this._SqlConnection, QueryToDelete.ToString());
                sql.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        listmax.Add(SqlDataResult.DataReader.GetString(0));
                        listmin.Add(SqlDataResult.DataReader.GetString(1));
                    }
                };
                sql.Execute(ConversionTraitment);
                // Each pass removes one row per duplicate group. Example: ids 10, 11 and 12 for
                // one pair. Pass 1 deletes 12 and maps 12 to 10, pass 2 deletes 11 and maps 11 to
                // 10, and pass 3 finds nothing, which ends the loop.
                if(listmax.Count > 0)
                    SQLExecute(String.Format("DELETE FROM remiseaveugle WHERE no_remiseaveugle IN({0})", StringSQL.GenerationIN(listmax)));
                for (int i = 0; i < listmax.Count; i++)
                {
                    // listmin[i] becomes NewNo and listmax[i] becomes OldNo, so each mappage row
                    // stores the deleted number as vno_interne and the kept number as rno_interne.
                    _InsertMappage(ConversionTraitment, "remiseaveugle", listmin[i], listmax[i]);
                }
            } while (listmax.Count > 0);

            // This constraint would fail if any duplicate pair were left, so it has to follow the
            // loop.
            SQLExecute("ALTER TABLE remiseaveugle ADD CONSTRAINT k_entvte_reglement UNIQUE (no_entvte, no_reglement)");
        }

        private void _InsertMappage(ProgressTraitment ConversionTraitment, string Table, string NewNo, string OldNo)
        {
            // _ReadQuery returns its initial empty value when no row matches, so the insert runs
            // only when this exact mapping is not yet stored.
            if (this._ReadQuery(ConversionTraitment, String.Format("SELECT vno_interne FROM mappage WHERE vno_interne = {0} AND rno_interne = {1} AND nomtable = '{2}'", OldNo, NewNo, Table)) == "")
            {
                SQLExecute(String.Format("INSERT INTO mappage (vno_interne, rno_interne, nomtable)  VALUES('{0}', '{1}', '{2}')", OldNo, NewNo, Table));
            }
        }

        /// <summary>
        /// Returns column 0 of the first row only and breaks after it; CancelCheck runs before that
        /// read.
        /// </summary>
        private String _ReadQuery(ProgressTraitment ConversionTraitment, String Query)
        {
            String donnee = "";
            SQLDirectReader sql = new SQLDirectReader(this._SqlConnection, Query);
            sql.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    donnee = SqlDataResult.DataReader.GetString(0);
                    break;
                }
            };
            sql.Execute(ConversionTraitment);

            return donnee;
        }
    }
}
