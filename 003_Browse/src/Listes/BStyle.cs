using System.Drawing;
using LoadResources;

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

        public BStyle()
        {
        }

        /// <summary>
        /// Style starting from the font of the list it is made for.
        /// </summary>
        public BStyle(BListView Owner)
        {
            if (Owner != null)
                Font = Owner.Font;
        }

        private string _IconPackImg;

        /// <summary>
        /// Name of the icon of the pack drawn at the left of the cell (Image), at IconSize; null
        /// for none.
        /// </summary>
        public string IconPackImg
        {
            get { return _IconPackImg; }
            set
            {
                _IconPackImg = value;
                Image = string.IsNullOrEmpty(value) ? null : LoadPack.Images(value, IconSize);
            }
        }

        private int _IconSize = 16;

        /// <summary>
        /// Size the icon is read at, in pixels.
        /// </summary>
        public int IconSize
        {
            get { return _IconSize; }
            set
            {
                _IconSize = value;
                if (!string.IsNullOrEmpty(_IconPackImg))
                    Image = LoadPack.Images(_IconPackImg, value);
            }
        }

        /// <summary>
        /// Font kept as it is when the user's theme changes the list's.
        /// </summary>
        public bool FixFont;

        /// <summary>
        /// The row's own look is drawn under this style.
        /// </summary>
        public bool EcritureStyleDefaut = true;

        /// <summary>
        /// Place of the image in the cell, as a designer gives it.
        /// </summary>
        public ContentAlignment ImageAlign = ContentAlignment.MiddleLeft;

        /// <summary>
        /// Look of the cell when its row is selected, and colour of its frame, as a designer gives
        /// them.
        /// </summary>
        public Color SelectBackColor = Color.Empty;
        public Color SelectForeColor = Color.Empty;
        public Font SelectFont;
        public Color CadreColor = Color.Empty;
    }
}
