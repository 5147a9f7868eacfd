using System.Data.Common;

namespace RepGestionSQL
{
    /// <summary>
    /// Résultat d'une requête, passé à DatasTraitment.
    /// </summary>
    public class SQLReaderResult
    {
        /// <summary>
        /// Lignes d'une lecture (TypeQuery.SQL); null for a scalar query.
        /// </summary>
        public readonly DbDataReader DataReader;

        /// <summary>
        /// Valeur d'une requête TypeQuery.EasyScalar; null for a NULL or no row.
        /// </summary>
        public readonly object ScalarResult;

        internal SQLReaderResult(DbDataReader DataReader, object ScalarResult)
        {
            this.DataReader = DataReader;
            this.ScalarResult = ScalarResult;
        }
    }
}
