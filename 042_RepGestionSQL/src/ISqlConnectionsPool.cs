using System.Data.Common;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
    /// <summary>
    /// Pool qui prête des connexions à la base.
    /// </summary>
    public interface ISqlConnectionsPool
    {
        /// <summary>
        /// Prend une connexion ouverte, à rendre par Delock. A TimeOut of -1 waits up to 5
        /// minutes.
        /// </summary>
        DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut = -1);

        /// <summary>
        /// Rend une connexion prise par GetConnection.
        /// </summary>
        void Delock(DbConnection Connection);

        /// <summary>
        /// Schéma de la base, lu au premier accès
        /// </summary>
        InfoTables BaseSchema { get; }

        bool Connected { get; }
    }
}
