namespace logger
{
    /// <summary>
    /// Codes d'erreur des échanges de jobs entre services de réplication.
    /// </summary>
    public static class ErrCodeErrors
    {
        public const uint ErrDaemonRepMsg201 = 0x02000080;
        public const uint ErrDaemonRepMsg202 = 0x02000081;
    }
}
