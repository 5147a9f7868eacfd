namespace RepDaemon
{
    /// <summary>
    /// How the service leaves the isolation mode (RepDaemon.IsolationRejoin).
    /// </summary>
    public enum IsolationRejoinMethods
    {
        /// <summary>Keeps what was done while isolated; the backup is dropped.</summary>
        Commit,
        /// <summary>Restores the base as it was before isolation.</summary>
        Rollback,
        /// <summary>Restores the base but stays isolated, keeping the backup for another try.</summary>
        Retry,
    }
}
