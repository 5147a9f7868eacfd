namespace DesignProgress
{
    /// <summary>
    /// Event of a progress control, such as the user asking to cancel.
    /// </summary>
    public delegate void VProgressBoxStdEventHandler(VProgressControl Source);
}
