/*
 * Context menu that carries its own VMenuItemCollection, a bar colour and an icon list, and
 * returns typed results from the base lookup methods. The constructor creates the collection with
 * this menu as its owner. MenuItems exposes it read-only, and the designer serializes it by
 * content.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace MelnoBex
{
    /// <summary>
    /// Menu contextuel amélioré et Modifié
    /// </summary>
    public class VContextMenu : ContextMenu
    {
        #region Private Variables
        private ImageList _IconMenu = null;
        private Color _ColorBar = SystemColors.Highlight;
        private VMenuItemCollection IMenu = null;
        #endregion
        #region Constructor
        public VContextMenu()
        {
            InitializeComponent();
            IMenu = new VMenuItemCollection(this);
        }
        private void InitializeComponent()
        {
        }
        #endregion
        #region Property
        [Description("Enumeration des menus")]
        [Category("Comportement")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public VMenuItemCollection MenuItems
        {
            get { return IMenu; }
        }
        [Description("Couleur de la barre verticale //désactivé")]
        [Category("Comportement")]
        [Browsable(true)]
        public Color ColorBar
        {
            get { return _ColorBar; }
            set { _ColorBar = value; }
        }
        [Description("Liste d'icone pour le menu")]
        [Category("Comportement")]
        [Browsable(true)]
        public ImageList IconMenu
        {
            get { return _IconMenu; }
            set { _IconMenu = value; }
        }
        #endregion
        #region Méthode 

#pragma warning disable CA1300 // Spécifier MessageBoxOptions
        /// <summary>
        /// Hides the base method; the result is cast with as, so a found item that is not a
        /// VMenuItem comes back as null.
        /// </summary>
        public new VMenuItem FindMenuItem(int type, System.IntPtr value)
#pragma warning restore CA1300 // Spécifier MessageBoxOptions
        {
            return base.FindMenuItem(type, value) as VMenuItem;
        }
#pragma warning disable CA1300 // Spécifier MessageBoxOptions
        /// <summary>
        /// Returns null when the containing menu is not a VContextMenu.
        /// </summary>
        public new VContextMenu GetContextMenu()
#pragma warning restore CA1300 // Spécifier MessageBoxOptions
        {
            return base.GetContextMenu() as VContextMenu;
        }
        /// <summary>
        /// Public entry to the protected OnPopup, raising Popup with empty event data.
        /// </summary>
        public void OnPopUp()
        {
            OnPopup(EventArgs.Empty);
        }
        #endregion
    }
}
