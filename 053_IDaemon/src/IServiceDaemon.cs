namespace IDaemon
{
    /// <summary>
    /// A service engine that the Windows service host starts and stops.
    /// </summary>
    public interface IServiceDaemon
    {
        /// <summary>
        /// Starts the engine; false tells the host to stop the service.
        /// </summary>
        bool Start();

        void Stop();
    }
}
