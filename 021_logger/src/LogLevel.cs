namespace logger
{
    /// <summary>
    /// Level of a journal entry, from the least to the most severe. The name is written into the
    /// journal and parsed back, and the values index per-level counters.
    /// </summary>
    public enum LogLevel
    {
        DEBUG = 0,
        INFO = 1,
        AUDIT = 2,
        WARN = 3,
        ERR = 4,
        CRITICAL = 5,
    }
}
