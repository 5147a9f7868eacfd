namespace RepGestionBase
{
    /// <summary>
    /// Values the service keeps in the internaldatas table, each under its name (data_name is the
    /// name of the value, as written here).
    /// </summary>
    public enum InternalDataTypes
    {
        BACKUP_DATE,
        BACKUP_REASON,
        BDDNUR,
        BaseSyncDate,
        BuildDate,
        DateDernierRepliement,
        InstructionMapData,
        InstructionMapDate,
        LAST_REPLICATOR_ID,
        LastNUR,
        LicSignalRevision,
        MagasinNUR,
        NURChecksum,
        OldCatalog,
        Old_NUR,
        ParamsLastUpdate,
        ParamsSignalRevision,
        PauseMins,
        SQLMaintenance,
        SYNC_BASE_DATE,
        SYNC_NUR_MAP,
        StartStreamingDate,
        Tag,
        TagBoot,
        Tag_Base,
        _LAST_BACKUP_DATE,
        _LAST_DB_RESTORE,
        _LAST_SYNC_DATE,
    }
}
