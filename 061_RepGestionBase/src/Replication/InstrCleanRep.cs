using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml.Serialization;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication.Utilities;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Nettoyage de la réplication : the instructions of the operations applied without error that
    /// every replicator has (those known by the map) are emptied. Without a map, the map is the
    /// lowest of those of the replicators in service, read where the instruction runs.
    /// </summary>
    [Serializable]
    public class InstrCleanRep : Instruction
    {
        /// <summary>
        /// Carte, sous la forme de RepMap.SaveToString ; null for none
        /// </summary>
        [XmlElement("map")]
        public string Carte;

        public InstrCleanRep()
        {
            Table = "operations";
        }

        public InstrCleanRep(RepMap Map)
            : this()
        {
            Carte = Map?.SaveToString();
        }

        internal override int Execute(OperationExecution Execution)
        {
            RepMap map = Carte != null ? RepMap.CreateFromString(Carte) : LowestMap(Execution);
            if (map == null)
                return 0;
            int rows = 0;
            foreach (RepPriorities priority in new HashSet<RepPriorities>((RepPriorities[])Enum.GetValues(typeof(RepPriorities))))
            {
                string unknown = map.UnknownCondition(priority);
                if (unknown == "TRUE")
                    continue;
                var sql = new SqlText("UPDATE operations SET instruction = '' WHERE flag = " + (int)OperationFlag.None + " AND instruction <> '' AND priority = " + (int)priority + " AND NOT " + unknown);
                rows += Execution.Execute(sql);
            }
            return rows;
        }

        private static RepMap LowestMap(OperationExecution Execution)
        {
            RepMap map = null;
            using (DbCommand command = new SqlText("SELECT map_point FROM rep_replicateur WHERE quarantaine = 0").CreateCommand(Execution.Connection))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    map = RepMap.MinimumOf(map, RepMap.CreateFromString(reader.IsDBNull(0) ? "" : reader.GetString(0)));
            }
            return map;
        }

        public override string ToString()
        {
            return "NETTOYAGE " + Carte;
        }
    }
}
