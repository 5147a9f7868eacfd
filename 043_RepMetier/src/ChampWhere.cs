using System.Collections.Generic;

namespace RepMetier
{
    /// <summary>
    /// Condition de lecture d'une table de l'objet, by its alias: Condition goes in the WHERE
    /// clause, Order in the ORDER BY, ConditionON in the ON of the table's LEFT JOIN. USE is set
    /// once a table of the object used it.
    /// </summary>
    public class ChampWhere
    {
        public readonly string Alias;
        public string Condition;
        public string Order;
        public string ConditionON;

        /// <summary>
        /// True once a table used the condition
        /// </summary>
        public bool USE;

        public ChampWhere(string Alias, string Condition)
            : this(Alias, Condition, "", "")
        {
        }

        public ChampWhere(string Alias, string Condition, string Order, string ConditionON)
        {
            this.Alias = Alias;
            this.Condition = Condition ?? "";
            this.Order = Order ?? "";
            this.ConditionON = ConditionON ?? "";
        }

        /// <summary>
        /// Conditions par alias ; with two conditions for one alias, the last one is kept.
        /// </summary>
        public static Dictionary<string, ChampWhere> DicChampWhere(List<ChampWhere> ChampWheres)
        {
            var dic = new Dictionary<string, ChampWhere>();
            if (ChampWheres != null)
            {
                foreach (ChampWhere champWhere in ChampWheres)
                    dic[champWhere.Alias] = champWhere;
            }
            return dic;
        }
    }
}
