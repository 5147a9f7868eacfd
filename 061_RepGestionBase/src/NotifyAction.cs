namespace RepGestionBase
{
    /// <summary>
    /// Notices that the service sends to the connected clients (the name is the head of the
    /// notice).
    /// </summary>
    public enum NotifyAction
    {
        /// <summary>A resynchronisation of the base is planned (data: seconds before it starts).</summary>
        PLANIFIED_RESYNC,

        /// <summary>The service enters or leaves isolation mode (data: the mode).</summary>
        ISOLATION_MODE,

        /// <summary>The service enters or leaves school mode (data: the mode).</summary>
        MODEECOLE_MODE,
    }
}
