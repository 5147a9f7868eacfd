namespace TemplateObjet
{
    /// <summary>
    /// A control that takes the current user's theme (fonts, colours) and, where it has one, its
    /// remembered layout.
    /// </summary>
    public interface IUpdateIU
    {
        /// <summary>
        /// Applies the theme; UserConfort gives the layout remembered for the window, null when
        /// there is none.
        /// </summary>
        void UpdateIU(UserConfort UserConfort);
    }
}
