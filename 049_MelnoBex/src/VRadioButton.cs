/*
 * Extends RadioButton so it takes the current user's theme each time it becomes visible, and so it
 * can serve as an IListBouton. TagVisible compares Visible with the last value it saw and reports
 * a switch to visible. The VisibleChanged handler then calls UpdateIU, which applies the theme's
 * font family, its text color, and a background suited to the Appearance. The IListBouton members
 * pass straight through to the RadioButton's own members.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    public class VRadioButton : RadioButton, IUpdateIU, IListBouton
    {
        private bool _TagVisible = false;

        public VRadioButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            this.VisibleChanged += VRadioButton_VisibleChanged;
        }

        /// <summary>
        /// Reading this has a side effect: it stores the current Visible and returns true only when
        /// Visible has changed to true since the last read. Example: the field starts false. On
        /// showing, it records true and returns true; on hiding, it records false and returns
        /// false; on showing again, it returns true.
        /// </summary>
        protected bool TagVisible
        {
            get
            {
                if (_TagVisible != this.Visible)
                {
                    _TagVisible = this.Visible;
                    return this.Visible;
                }
                else
                    return false;
            }
        }

        private void VRadioButton_VisibleChanged(object sender, EventArgs e)
        {
            // The null argument is never read by UpdateIU's body.
            if (TagVisible == true) UpdateIU(null);
        }

        /// <summary>
        /// This button has no icon pack image; the getter always returns null.
        /// </summary>
        public string ImageFromIconPack { get { return null; } }

        private void InitializeComponent()
        {

        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode == false && Parametre.CurrentUser.Params != null)
                if (Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
                {
                    // Only the font family comes from the theme; the button keeps its own size and
                    // style.
                    this.Font = new Font(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre.FontFamily, this.Font.Size, this.Font.Style);
                    this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
                    this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;

                    // Normal appearance copies the parent's back color, which needs Parent to be
                    // set. Button appearance uses the visual style background instead.
                    if (this.Appearance == Appearance.Normal)
                    {
                        this.BackColor = this.Parent.BackColor;
                    }
                    else
                    {
                        this.UseVisualStyleBackColor = true;
                    }
                }
        }

        #region Heritage IListBouton

        bool IListBouton.Enabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                Enabled = value;
            }
        }

        int IListBouton.ImageIndex
        {
            get
            {
                return ImageIndex;
            }
            set
            {
                ImageIndex = value;
            }
        }

        ImageList IListBouton.ImageList
        {
            get
            {
                return ImageList;
            }
        }

        Image IListBouton.Image
        {
            get
            {
                return Image;
            }
        }

        event EventHandler IListBouton.Click
        {
            add
            {
                Click += value;
            }
            remove
            {
                Click -= value;
            }
        }
        /// <summary>
        /// Forwards to RadioButton.PerformClick, so callers of the interface raise the same Click
        /// that the explicit event accessors above subscribe to.
        /// </summary>
        void IListBouton.PerformClick()
        {
            PerformClick();
        }
        #endregion
    }
}
