using System.Threading;

namespace RepGestionSQL
{
    /// <summary>
    /// Accès exclusif au pool, tenu par le thread qui l'a demandé.
    /// </summary>
    public class SqlAccessLockContext
    {
        public readonly SqlMaintenanceOperation LockReason;
        public readonly string Explain;

        /// <summary>
        /// The thread that created the context; only it gets connections while the lock is held.
        /// </summary>
        public readonly Thread LockingThread = Thread.CurrentThread;

        /// <summary>
        /// Avancement de l'opération, en pourcentage
        /// </summary>
        public int LockProgress { get; set; }

        public SqlAccessLockContext(SqlMaintenanceOperation Reason, string Explain)
        {
            LockReason = Reason;
            this.Explain = Explain;
        }
    }
}
