using System;

namespace RepDaemon.Manager
{
    /// <summary>
    /// Answer of the manager to posted metrics.
    /// </summary>
    public class MetricsResult
    {
        /// <summary>
        /// Time (UTC) before which the next metrics are not welcome.
        /// </summary>
        public DateTime MinimumNextTimeDate { get; set; }
    }
}
