using System;
using System.Collections.Generic;
using System.Data.Common;
using RepCommon.Constantes;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities
{
    /// <summary>
    /// Numéros d'opérations : a count shifted by ConstId.BITSSHIFT, plus the NUR of the replicator
    /// that made the operation.
    /// </summary>
    public static class OpIdUtils
    {
        /// <summary>
        /// Forme lisible d'un numéro d'opération : "count.NUR".
        /// </summary>
        public static string Format(this ulong OperationId)
        {
            return (OperationId >> ConstId.BITSSHIFT) + "." + (OperationId & (ulong)ConstId.IDNUMMASK);
        }

        /// <summary>
        /// NUR du réplicateur qui a fait l'opération
        /// </summary>
        public static int NUR(this ulong OperationId)
        {
            return (int)(OperationId & (ulong)ConstId.IDNUMMASK);
        }

        /// <summary>
        /// Compte de l'opération chez le réplicateur qui l'a faite
        /// </summary>
        public static ulong ID(this ulong OperationId)
        {
            return OperationId >> ConstId.BITSSHIFT;
        }

        /// <summary>
        /// Numéros des opérations qui remplissent la condition (the text after WHERE, with its
        /// ORDER BY if any).
        /// </summary>
        public static ulong[] GetFromBase(ProgressTraitment tt, ISqlConnectionsPool SqlPool, DbConnection SqlConnection, string Condition)
        {
            var result = new List<ulong>();
            var reader = SqlConnection != null
                ? new SQLDirectReader(SqlConnection, "SELECT op_id FROM operations WHERE " + Condition)
                : new SQLDirectReader(SqlPool, "SELECT op_id FROM operations WHERE " + Condition);
            reader.DatasTraitment += (Reader, Result) =>
            {
                while (Result.DataReader.Read())
                    result.Add(unchecked((ulong)Convert.ToInt64(Result.DataReader.GetValue(0))));
            };
            reader.Execute(tt);
            return result.ToArray();
        }
    }
}
