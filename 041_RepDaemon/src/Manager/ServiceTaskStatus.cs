namespace RepDaemon.Manager
{
    /// <summary>
    /// Status of a task of the manager.
    /// </summary>
    public enum ServiceTaskStatus
    {
        New,
        Finished,
        OnError,
        Cancelled,
    }
}
