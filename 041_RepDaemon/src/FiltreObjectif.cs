/*
 * Turns objective rows into a display list, using "type" to give each row a role: a type "1" row
 * sets a baseline that is subtracted from the type "2" and "3" values after it, and a kept type
 * "2" row stops any later type "3" row. The loop depends on row order and changes kept rows in
 * place, rewriting "value" and adding a formatted "valuebull".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;

namespace RepDaemon
{
    using DictList = List<Dictionary<string, Object>>;
    using C = WebService2.ConnecteurWebFrom;
    /// <summary>
    /// Filtre client Révision 15.01.2022
    /// </summary>
    public class FiltreObjectif : IProcCal
    {
        /// <summary>
        /// <seealso cref="IProcCal.GetData(ContexteMetier, DictList)"/>
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="ListDonnees"></param>
        /// <returns></returns>
        public DictList GetData(ContexteMetier ContexteMetier, DictList ListDonnees)
        {
            
            var lstStock = new DictList();

            decimal BaD = 0;
            bool IsCa = false;

            foreach (var item in ListDonnees)
            {
                // Rows with no value or no type are dropped, and so is any type other than "1",
                // "2" or "3".
                if (item["value"] == null || item["type"] == null)
                    continue;

                switch (Convert.ToString(item["type"]))
                {
                    case "1":
                        BaD = Convert.ToDecimal(item["value"]);
                        lstStock.Add(item);
                        break;

                    case "2":
                        if (Convert.ToDecimal(item["value"]) != 0)
                        {
                            // Example: with a baseline of 100, a value of 250 becomes 150 and a
                            // value of 80 is floored to 0. "symbole" must be present here because
                            // ToString is called on it.
                            item["value"] = Math.Max(Convert.ToDecimal(item["value"]) - BaD, 0);
                            item["valuebull"] = C.FormatPrix(ContexteMetier, Convert.ToDecimal(item["value"]), item["symbole"].ToString());
                            lstStock.Add(item);
                            IsCa = true;
                        }
                        break;

                    case "3":                        
                        // Only type "3" rows met before the first kept type "2" row pass; a type
                        // "2" row that comes later does not remove them.
                        if(!IsCa)
                        {
                            item["value"] = Math.Max(Convert.ToDecimal(item["value"]) - BaD, 0);
                            item["valuebull"] = C.FormatPrix(ContexteMetier, Convert.ToDecimal(item["value"]), item["symbole"].ToString());
                            lstStock.Add(item);
                        }                    
                        break;
                }        
            }

            return lstStock;
        }
    }
}
