using System.Drawing;

namespace Listes
{
    /// <summary>
    /// Apparence d'une cellule, chosen by its number (BListViewSubItem.Apparence) in the list's
    /// StyleCase: colours, font and an image drawn at the left of the cell. Empty colours and a
    /// null font keep the row's own.
    /// </summary>
    public partial class BStyle
    {
        public Color BackColor = Color.Empty;
        public Color ForeColor = Color.Empty;
        public Font Font;

        /// <summary>
        /// Image drawn at the left of the cell, scaled down to the row's height when taller.
        /// </summary>
        public Image Image;
    }
}
