namespace TemplateObjet
{
    /// <summary>
    /// A window that remembers the layout of its controls for the user.
    /// </summary>
    public interface IUserConfort
    {
        /// <summary>
        /// The layout values of this window.
        /// </summary>
        UserConfort UserConfort { get; }
    }
}
