namespace RepGestionSQL
{
    /// <summary>
    /// Motif d'un accès exclusif à la base de données.
    /// </summary>
    public enum SqlMaintenanceOperation
    {
        None = 0,
        SnapShot,
        Synchro,
        Check,
        CheckAuto,
        DatabaseMigration,
        Isolate,
        Optimize,
        Restore,
    }
}
