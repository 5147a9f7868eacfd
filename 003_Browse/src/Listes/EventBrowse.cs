namespace Listes
{
    /// <summary>
    /// A Browse has shown the rows it read.
    /// </summary>
    public delegate void EventBrowse(object sender, EventBrowseArgs e);
}
