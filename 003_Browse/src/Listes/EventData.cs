namespace Listes
{
    /// <summary>
    /// Handler of a list's creation, modification and deletion events.
    /// </summary>
    public delegate void EventData(object sender, BrowseEventDataArgs e);
}
