namespace AvForm.HotSpot
{
    /// <summary>
    /// How a hot spot marks its control: a balloon pointing at it, or a frame around it.
    /// </summary>
    public enum VCtrlHotSpotMode
    {
        Bulle,
        Cadre,
    }
}
