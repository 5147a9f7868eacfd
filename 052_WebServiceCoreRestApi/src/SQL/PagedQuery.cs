using System;
using RepGestionBase;
using RepGestionSQL.AutoSql;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// Lecture d'une page des lignes d'un AutoSqlQuery.
    /// </summary>
    public static class PagedQuery<T> where T : new()
    {
        /// <summary>
        /// La page que Pager demande (the default page when null): the query sorted on Pager.Sort
        /// then on the key member, cut to Nb rows from Debut; Total counted when Pager.TI is set.
        /// </summary>
        public static PagedResult<T> Run(ContexteMetier Contexte, AutoSqlQuery<T> Query, PagerConfig Pager)
        {
            Pager = Pager ?? new PagerConfig();
            var result = new PagedResult<T> { Debut = Pager.Debut };
            string sql = Query.BuildQuery();
            if (Pager.TI)
                result.Total = Contexte.SqlGet<long>("SELECT count(*) FROM (" + sql + ") AS q");

            string order = "";
            if (!string.IsNullOrWhiteSpace(Pager.Sort))
            {
                string[] sort = Pager.Sort.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                order = "\"" + sort[0].Replace("\"", "") + "\"" + (sort.Length > 1 && sort[1].Trim().ToUpperInvariant() == "DESC" ? " DESC" : "");
            }
            string pk = Query.GetPK();
            if (pk != null && (Pager.Sort == null || !Pager.Sort.Trim().StartsWith(pk + " ") && Pager.Sort.Trim() != pk))
                order += (order == "" ? "" : ", ") + "\"" + pk + "\"";
            sql = "SELECT * FROM (" + sql + ") AS q" + (order == "" ? "" : " ORDER BY " + order);
            if (Pager.Nb > 0)
                sql += " LIMIT " + Pager.Nb;
            if (Pager.Debut > 0)
                sql += " OFFSET " + Pager.Debut;

            Contexte.SQLReader(sql, row => result.Items.Add(Query.Fetch(row.DataReader)));
            return result;
        }
    }
}
