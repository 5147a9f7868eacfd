using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities
{
    /// <summary>
    /// What a child replication service receives: the operations of the stores of its group
    /// (rep_replicateur.no_groupe_magasins, magasin_groupe) and of no store in particular; none
    /// when it has no group. JobType 0: every kind of operation but those between services.
    /// </summary>
    public class ReplicationFiltersConfig
    {
        const string SqlMagasins = "SELECT mg.no_magasin FROM rep_replicateur AS r JOIN magasin_groupe AS mg ON (mg.no_groupe_magasins = r.no_groupe_magasins) WHERE r.no_rep_replicateur = @no ORDER BY mg.no_magasin";

        /// <summary>
        /// Stores of the child; empty: no filter on the stores.
        /// </summary>
        public long[] Magasins = new long[0];

        /// <summary>
        /// Kinds of operation sent (flags); 0: all but those between services.
        /// </summary>
        public JobTypes JobType = 0;

        /// <summary>
        /// The stores as an SQL array (ARRAY[...]::bigint[]).
        /// </summary>
        public string SqlArrayMagasins
        {
            get { return "ARRAY[" + string.Join(",", Magasins) + "]::bigint[]"; }
        }

        /// <summary>
        /// The stores as a JSON array.
        /// </summary>
        public string MagasinsToJson()
        {
            return "[" + string.Join(",", Magasins) + "]";
        }

        /// <summary>
        /// Reads the filter of the replicator.
        /// </summary>
        public void Load(ContexteMetier ctx, string noReplicateur)
        {
            Load(ctx.ProgressTraitment, ctx.SqlConnection, noReplicateur);
        }

        public void Load(ProgressTraitment tt, DbConnection sqlConnection, string noReplicateur)
        {
            tt?.CancelCheck();
            var magasins = new List<long>();
            using (DbCommand command = sqlConnection.CreateCommand())
            {
                command.CommandText = SqlMagasins;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "no";
                parameter.Value = Convert.ToInt64(noReplicateur);
                command.Parameters.Add(parameter);
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        magasins.Add(Convert.ToInt64(reader.GetValue(0)));
            }
            Magasins = magasins.ToArray();
        }

        /// <summary>
        /// Both filters send the same operations.
        /// </summary>
        public bool IsSameAs(ReplicationFiltersConfig other)
        {
            return other != null && JobType == other.JobType && Magasins.SequenceEqual(other.Magasins);
        }
    }
}
