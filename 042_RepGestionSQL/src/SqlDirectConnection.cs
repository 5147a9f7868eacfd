using System.Data.Common;

namespace RepGestionSQL
{
    /// <summary>
    /// Connexion directe : a connection already taken (and kept) by the caller, with the pool it
    /// comes from.
    /// </summary>
    public class SqlDirectConnection
    {
        /// <summary>
        /// Pool de la connexion
        /// </summary>
        public readonly ISqlConnectionsPool SqlPool;

        /// <summary>
        /// Connexion
        /// </summary>
        public readonly DbConnection SqlConnection;

        public SqlDirectConnection(ISqlConnectionsPool SqlPool, DbConnection SqlConnection)
        {
            this.SqlPool = SqlPool;
            this.SqlConnection = SqlConnection;
        }
    }
}
