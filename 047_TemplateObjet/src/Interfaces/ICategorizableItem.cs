using IOLicence;

namespace TemplateObjet.Interfaces
{
    /// <summary>
    /// An item shown in a tree of categories, such as a scheduled task, a report or a deleted
    /// row.
    /// </summary>
    public interface ICategorizableItem
    {
        /// <summary>
        /// Identifies the item among those of the tree.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Path of the item's category in the tree, levels separated by '/' or '|'.
        /// </summary>
        string CategoryPath { get; set; }

        /// <summary>
        /// Name of the item's icon in the icon pack.
        /// </summary>
        string Image { get; }

        /// <summary>
        /// True when the user may rename the item.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Text shown for the item.
        /// </summary>
        string Titre { get; set; }

        /// <summary>
        /// True when a user holding these rights may use the item.
        /// </summary>
        bool IsEnabled(Rights Rights);
    }
}
