namespace RepDaemon.Manager
{
    /// <summary>
    /// Answer to a DNS update: the task that publishes it (0: none, done at once).
    /// </summary>
    public class DnsUpdateResult
    {
        public long TaskId { get; set; }
    }
}
