using System.Data.Common;
using TemplateObjet;

namespace RepGestionSQL
{
    /// <summary>
    /// Pool propriétaire de la base : il accorde les accès exclusifs de maintenance.
    /// </summary>
    public interface ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Ferme toutes les connexions sauf SqlConnection, et n'en délivre plus qu'au thread
        /// appelant jusqu'à ReleaseExclusiveAccess.
        /// </summary>
        SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, DbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain = null);

        void ReleaseExclusiveAccess(SqlAccessLockContext Context);
    }
}
