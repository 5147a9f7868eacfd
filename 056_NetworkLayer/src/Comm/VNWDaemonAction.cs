namespace NetworkLayer.Comm
{
    /// <summary>
    /// Situations in which the network layer refuses a query by itself; the daemon's ActionMsg
    /// handlers choose the answer to send.
    /// </summary>
    public enum VNWDaemonAction
    {
        InvalideLicence,
        InvalideSessionID,
        BadPassword,
        SilentClose,
        SpecialSlot,

        /// <summary>A query arrived while the daemon is stopping; the slot is closed after the
        /// answer.</summary>
        CloseSession,
    }
}
