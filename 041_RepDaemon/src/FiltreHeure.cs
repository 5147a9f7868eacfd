/*
 * Filters data rows by the current hour: a row with a non-zero "value" always passes, while a row
 * whose value is null or zero passes only once its "category" hour has been reached, and is
 * dropped if it has no category.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;

namespace RepDaemon
{
    using DictList = List<Dictionary<string, Object>>;
    using C = WebService2.ConnecteurWebFrom;

    /// <summary>
    /// Filtre client Révision 15.01.2022
    /// </summary>
    public class FiltreHeure : IProcCal
    {
        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="ListDonnees"></param>
        /// <returns></returns>
        public DictList GetData(ContexteMetier ContexteMetier, DictList ListDonnees)
        {
            var lstStock = new DictList();

            foreach (var item in ListDonnees)
            {
                if (item["value"] != null && Convert.ToDecimal(item["value"]) != 0)
                {
                    lstStock.Add(item);
                    continue;
                }

                if (item["category"] == null)
                    continue;

                // Example: at 09:40 the current hour is 9, so a zero-value row with category 9 is
                // kept and one with category 10 is dropped.
                if (Convert.ToInt32(item["category"]) <= DateTime.Now.Hour)
                    lstStock.Add(item);
            }

            return lstStock;
        }
    }
}
