namespace RepDaemon
{
    /// <summary>
    /// Last count of the operations queue and size of the base (RepDaemon.RefreshQueueStats).
    /// </summary>
    public class RepDbStats
    {
        /// <summary>
        /// Operations of the queue.
        /// </summary>
        public class QueueStats
        {
            /// <summary>Operations in the table.</summary>
            public int Nb;
            /// <summary>Total size of their instructions.</summary>
            public long Size;
            /// <summary>Operations in error.</summary>
            public int NbErr;
        }

        public readonly QueueStats OpQueue = new QueueStats();

        /// <summary>
        /// Size of the base on disk, in bytes.
        /// </summary>
        public long DBSize;
    }
}
