using System.Collections.Generic;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Entrées de stock : orders (entcde), movements (entmvt) and store movements (mvtmagasin).
    /// </summary>
    public partial class MetierEntrer
    {
        /// <summary>
        /// Lignes traitées à chaque appel de CalculTLRKey
        /// </summary>
        private const int TailleLot = 1000;

        private static readonly string[] Tables = { "entcde", "entmvt", "mvtmagasin" };

        /// <summary>
        /// Sur le TLR : gives the next documents of entcde, entmvt and mvtmagasin that have no
        /// keytlr yet the following numbers of their table (in the order of their numbers), at
        /// most 1000 a table, through the replication. Returns how many got one: call again until
        /// it gives 0.
        /// </summary>
        public static int CalculTLRKey(ContexteMetier Contexte)
        {
            int total = 0;
            foreach (string table in Tables)
            {
                total += CalculTLRKey(Contexte, table);
            }
            return total;
        }

        private static int CalculTLRKey(ContexteMetier Contexte, string Table)
        {
            List<long> numeros = Contexte.SqlList<long>("SELECT no_" + Table + " FROM " + Table + " WHERE keytlr IS NULL ORDER BY no_" + Table + " LIMIT {0}", TailleLot);
            if (numeros.Count == 0)
            {
                return 0;
            }
            long key = Contexte.SqlGet<long>("SELECT COALESCE(MAX(keytlr), 0) FROM " + Table);
            var instructions = new Instructions();
            foreach (long no in numeros)
            {
                instructions.Add(new InsUpdateMagic(Table, new NumField("keytlr", (++key).ToString()), no));
            }
            Contexte.SendToReplicateur(instructions, RepPriorities.daemon, JobTypes.RDM);
            return numeros.Count;
        }
    }
}
