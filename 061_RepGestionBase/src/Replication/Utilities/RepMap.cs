using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using RepCommon.Constantes;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities
{
    /// <summary>
    /// Carte de réplication : for each priority and each NUR, the highest operation count that a
    /// replicator holds (OpIdUtils.ID). An operation is known by the map when its count is at
    /// most the map's count for its priority and NUR. Written "priority:NUR=count;..." in
    /// rep_replicateur.map_point and exchanged by the replicators.
    /// </summary>
    public class RepMap
    {
        /// <summary>
        /// État de la carte d'un réplicateur : how many operations of each priority it lacks.
        /// </summary>
        public class CleanBarrierResult
        {
            public string NoReplicateur;
            public string URL;
            public int Port;
            public DateTime MapDate;
            public RepMap Map;

            /// <summary>
            /// Nombre d'opérations qui lui manquent, par priorité (index = value of the priority)
            /// </summary>
            public ulong[] OpEnRetards;
        }

        private readonly SortedDictionary<int, SortedDictionary<int, ulong>> _Map = new SortedDictionary<int, SortedDictionary<int, ulong>>();

        /// <summary>
        /// Compte le plus haut connu pour cette priorité et ce NUR ; 0 for none
        /// </summary>
        public ulong this[RepPriorities Priority, int NUR]
        {
            get
            {
                lock (_Map)
                {
                    SortedDictionary<int, ulong> nurs;
                    ulong count;
                    if (_Map.TryGetValue((int)Priority, out nurs) && nurs.TryGetValue(NUR, out count))
                        return count;
                    return 0;
                }
            }
            set
            {
                lock (_Map)
                {
                    SortedDictionary<int, ulong> nurs;
                    if (!_Map.TryGetValue((int)Priority, out nurs))
                        _Map[(int)Priority] = nurs = new SortedDictionary<int, ulong>();
                    nurs[NUR] = value;
                }
            }
        }

        /// <summary>
        /// Retient l'opération, si elle dépasse ce que la carte connaît.
        /// </summary>
        public void Add(RepPriorities Priority, ulong OperationId)
        {
            lock (_Map)
            {
                if (OperationId.ID() > this[Priority, OperationId.NUR()])
                    this[Priority, OperationId.NUR()] = OperationId.ID();
            }
        }

        /// <summary>
        /// True when the map knows the operation.
        /// </summary>
        public bool Exists(RepPriorities Priority, ulong OperationId)
        {
            return OperationId.ID() <= this[Priority, OperationId.NUR()];
        }

        /// <summary>
        /// Compte le plus haut de ce NUR, toutes priorités confondues
        /// </summary>
        public ulong GetMaxIDForNUR(int NUR)
        {
            lock (_Map)
            {
                ulong max = 0;
                foreach (SortedDictionary<int, ulong> nurs in _Map.Values)
                {
                    ulong count;
                    if (nurs.TryGetValue(NUR, out count) && count > max)
                        max = count;
                }
                return max;
            }
        }

        private List<KeyValuePair<int, ulong>> Entries(RepPriorities Priority)
        {
            lock (_Map)
            {
                SortedDictionary<int, ulong> nurs;
                return _Map.TryGetValue((int)Priority, out nurs) ? nurs.ToList() : new List<KeyValuePair<int, ulong>>();
            }
        }

        /// <summary>
        /// Condition SQL (sur op_id) des opérations de cette priorité que la carte ne connaît pas
        /// </summary>
        public string UnknownCondition(RepPriorities Priority)
        {
            var known = Entries(Priority).Select(e => string.Format(CultureInfo.InvariantCulture, "(op_id & {0} = {1} AND op_id >> {2} <= {3})", ConstId.IDNUMMASK, e.Key, ConstId.BITSSHIFT, e.Value)).ToList();
            return known.Count == 0 ? "TRUE" : "NOT (" + string.Join(" OR ", known) + ")";
        }

        /// <summary>
        /// Ajoute à la requête la condition des opérations de cette priorité que cette carte
        /// connaît et que la carte distante ne connaît pas ; false, with nothing added, when there
        /// is none.
        /// </summary>
        public bool GenerateWhereConditionForPriority(RepMap Remote, StringBuilder Sql, RepPriorities Priority)
        {
            var missing = new List<string>();
            foreach (KeyValuePair<int, ulong> entry in Entries(Priority))
            {
                ulong remote = Remote == null ? 0 : Remote[Priority, entry.Key];
                if (entry.Value > remote)
                    missing.Add(string.Format(CultureInfo.InvariantCulture, "(op_id & {0} = {1} AND op_id >> {2} > {3})", ConstId.IDNUMMASK, entry.Key, ConstId.BITSSHIFT, remote));
            }
            if (missing.Count == 0)
                return false;
            Sql.Append("(" + string.Join(" OR ", missing) + ")");
            return true;
        }

        public string SaveToString()
        {
            lock (_Map)
            {
                var parts = new List<string>();
                foreach (KeyValuePair<int, SortedDictionary<int, ulong>> priority in _Map)
                    foreach (KeyValuePair<int, ulong> nur in priority.Value)
                        parts.Add(priority.Key.ToString(CultureInfo.InvariantCulture) + ":" + nur.Key.ToString(CultureInfo.InvariantCulture) + "=" + nur.Value.ToString(CultureInfo.InvariantCulture));
                return string.Join(";", parts);
            }
        }

        /// <summary>
        /// Lit la forme écrite par SaveToString ; an empty text gives an empty map.
        /// </summary>
        public static RepMap CreateFromString(string Text)
        {
            var map = new RepMap();
            if (string.IsNullOrEmpty(Text))
                return map;
            foreach (string part in Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = part.Split('=');
                string[] key = keyValue[0].Split(':');
                map[(RepPriorities)int.Parse(key[0], CultureInfo.InvariantCulture), int.Parse(key[1], CultureInfo.InvariantCulture)] = ulong.Parse(keyValue[1], CultureInfo.InvariantCulture);
            }
            return map;
        }

        /// <summary>
        /// Carte des opérations de la base
        /// </summary>
        public static RepMap BuildFromBase(ContexteMetier Contexte)
        {
            var map = new RepMap();
            Contexte.SqlForEach(string.Format(CultureInfo.InvariantCulture, "SELECT priority, (op_id & {0})::int, MAX(op_id >> {1}) FROM operations GROUP BY 1, 2", ConstId.IDNUMMASK, ConstId.BITSSHIFT),
                r => map[(RepPriorities)r.GetInt32(0), r.GetInt32(1)] = unchecked((ulong)r.GetInt64(2)));
            return map;
        }

        /// <summary>
        /// Ce que les deux cartes connaissent toutes deux ; null stands for no map.
        /// </summary>
        public static RepMap MinimumOf(RepMap First, RepMap Second)
        {
            if (First == null)
                return Second;
            if (Second == null)
                return First;
            var map = new RepMap();
            lock (First._Map)
            {
                foreach (KeyValuePair<int, SortedDictionary<int, ulong>> priority in First._Map)
                    foreach (KeyValuePair<int, ulong> nur in priority.Value)
                    {
                        ulong other = Second[(RepPriorities)priority.Key, nur.Key];
                        if (other > 0)
                            map[(RepPriorities)priority.Key, nur.Key] = Math.Min(nur.Value, other);
                    }
            }
            return map;
        }

        /// <summary>
        /// État des cartes des réplicateurs en service (rep_replicateur.map_point).
        /// </summary>
        public static CleanBarrierResult[] CheckCleanBarrier(ProgressTraitment tt, DbConnection SqlConnection)
        {
            var results = new List<CleanBarrierResult>();
            new SQLDirectReader(SqlConnection, "SELECT no_rep_replicateur, url, port, map_point, map_point_date FROM rep_replicateur WHERE quarantaine = 0 ORDER BY no_rep_replicateur")
                .OnData((reader, result) =>
                {
                    while (result.DataReader.Read())
                        results.Add(new CleanBarrierResult
                        {
                            NoReplicateur = result.DataReader.GetString(0),
                            URL = result.DataReader.GetString(1),
                            Port = result.DataReader.GetInt32(2),
                            Map = CreateFromString(result.DataReader.GetString(3)),
                            MapDate = result.DataReader.IsDBNull(4) ? DateTime.MinValue : result.DataReader.GetDateTime(4),
                        });
                })
                .Execute(tt);
            int priorities = Enum.GetValues(typeof(RepPriorities)).Cast<int>().Max() + 1;
            foreach (CleanBarrierResult barrier in results)
            {
                barrier.OpEnRetards = new ulong[priorities];
                for (int p = 0; p < priorities; p++)
                {
                    object count = SQLDirectReader.Scalar(tt, SqlConnection, "SELECT count(*) FROM operations WHERE priority = " + p + " AND " + barrier.Map.UnknownCondition((RepPriorities)p));
                    barrier.OpEnRetards[p] = Convert.ToUInt64(count);
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Plus ancienne opération qui garde ses instructions, of this priority or of any when
        /// Priority is negative; PriorityOPID.Empty when there is none.
        /// </summary>
        public static PriorityOPID GetOldestOperation(ContexteMetier Contexte, int Priority)
        {
            var oldest = PriorityOPID.Empty;
            Contexte.SqlForEach("SELECT priority, op_id FROM operations WHERE instruction <> '' AND instruction IS NOT NULL AND ({0} < 0 OR priority = {0}) ORDER BY oa LIMIT 1",
                r => oldest = new PriorityOPID((RepPriorities)r.GetInt32(0), unchecked((ulong)r.GetInt64(1))), Priority);
            return oldest;
        }

        /// <summary>
        /// Réplicateurs dont la carte ne connaît pas encore l'opération
        /// </summary>
        public static CleanBarrierResult[] CheckCleanBarrierForAnOp(CleanBarrierResult[] Barriers, PriorityOPID Operation)
        {
            if (Barriers == null || Operation.OpId == 0)
                return new CleanBarrierResult[0];
            return Barriers.Where(b => !b.Map.Exists(Operation.Priority, Operation.OpId)).ToArray();
        }

        public override string ToString()
        {
            return SaveToString();
        }
    }
}
