/*
 * Menu item extending VBaseMenuItem with a child VMenuItemCollection, an icon index or image,
 * right-aligned text and an ActiveChecked flag. Each constructor forwards its arguments to the
 * base and then creates a collection owned by this item. The image can be set directly, or by name
 * from the icon pack, which loads it only outside design mode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using LoadResources;

namespace MelnoBex
{
    /// <summary>
    /// Item de menu amélioré et Modifié
    /// </summary>
    public class VMenuItem : VBaseMenuItem
    {
        private Image _Image = null;
        private bool _ActiveChecked = false;

        private VMenuItemCollection _IMenu = null;
        /// <summary>
        /// -1 means no icon index has been set.
        /// </summary>
        private int _IndexIcon = -1;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _RightText = string.Empty;
        public VMenuItem() : base()
        {
            _IMenu = new VMenuItemCollection(this);
        }
        public VMenuItem(string text) : base(text)
        {
            _IMenu = new VMenuItemCollection(this);
        }
        public VMenuItem(string text, EventHandler onClick) : base(text, onClick)
        {
            _IMenu = new VMenuItemCollection(this);
        }
        public VMenuItem(string text, EventHandler onClick, Shortcut shortcut) : base(text, onClick, shortcut)
        {
            _IMenu = new VMenuItemCollection(this);
        }
        [Description("Enumeration des menus")]
        [Category("Comportement")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public virtual VMenuItemCollection MenuItems
        {
            get { return _IMenu; }
        }
        [Description("indexe de l'icone")]
        [Browsable(true)]
        [DefaultValue(-1)]
        public int IndexIcon
        {
            get { return _IndexIcon; }
            set { _IndexIcon = value; }
        }
        [Description("Image")]
        [Browsable(true)]
        [DefaultValue(-1)]
        public Image Image
        {
            get { return _Image; }
            set { _Image = value; }
        }

        private string iconPackImg = null;

        [Editor(typeof(MelnoBex.Designers.LoadPackImageDesigner), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Image puisée dans l'IconPack")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue("")]
        public string ImageFromIconPack
        {
            get { return iconPackImg; }
            set
            {
                iconPackImg = value;
                // A null or blank name leaves Image unchanged; a non-blank one clears it in design
                // mode and loads it from LoadPack otherwise.
                if (iconPackImg != null)
                {
                    if ((iconPackImg.Trim() != ""))
                    {
                        if (Parametre.Params.DesignMode)
                        {
                            Image = null;

                        }
                        else
                        {
                            Image = LoadPack.Images(iconPackImg);
                        }
                    }
                }
            }
        }

        [Description("Active la case cocher ou l'option radio")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ActiveChecked
        {
            get { return _ActiveChecked; }
            set { _ActiveChecked = value; }
        }

        [Description("Obtient ou défini le text aligné à droite")]
        [Browsable(true)]
        [DefaultValue("")]
        public string RightText
        {
            get { return _RightText; }
            set { _RightText = value; }
        }
        #region Méthode 

#pragma warning disable CA1300 // Spécifier MessageBoxOptions
        /// <summary>
        /// Hides the base lookup; a result that is not a VMenuItem comes back as null.
        /// </summary>
        public new VMenuItem FindMenuItem(int type, System.IntPtr value)
#pragma warning restore CA1300 // Spécifier MessageBoxOptions
        {
            return base.FindMenuItem(type, value) as VMenuItem;
        }
#pragma warning disable CA1300 // Spécifier MessageBoxOptions
        /// <summary>
        /// Returns the containing menu as a VContextMenu, or null when it is another kind of menu.
        /// </summary>
        public new VContextMenu GetContextMenu()
#pragma warning restore CA1300 // Spécifier MessageBoxOptions
        {
            return base.GetContextMenu() as VContextMenu;
        }
        #endregion
    }
}
