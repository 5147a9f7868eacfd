/*
 * Check box that reports value changes through a DataChanged event and restyles itself from the
 * current user's theme each time it becomes visible. The constructor hooks CheckedChanged to raise
 * DataChanged. InitializeComponent hooks VisibleChanged to a handler that uses TagVisible to
 * detect a hidden-to-visible change before calling UpdateIU. An image can be assigned by name from
 * the icon pack, and it is loaded only outside design mode.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TemplateObjet;
using Parametre;
using MelnoBex.Designers;
using LoadResources;

namespace MelnoBex
{
    public class VCheckBox : CheckBox, IHotModifiableCtrl, IUpdateIU
    {
        private const int _CheckBoxSize = 16;
        private bool _Colorfix = false;
        private bool _TagVisible = false;


        public VCheckBox()
        {
            // Double buffering is on and ResizeRedraw is explicitly off, so a resize alone does
            // not repaint the whole control.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, false);
            InitializeComponent();
            CheckedChanged += VCheckBox_CheckedChanged;
        }
        public void SelectToCorrect() { }

        private string iconPackImg = null;

        #region Pour hotmoded
        /// <summary>
        /// Lets other code raise DataChanged with this control as sender, the same way a
        /// check-state change does.
        /// </summary>
        public void OnDataChanged()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
        #endregion
        #region Property

        [Description("Si vrai le label garde ca couleur quelque soit le thème")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ColorFix
        {
            get
            {
                return _Colorfix;
            }
            set
            {
                _Colorfix = value;
            }
        }


        [Editor(typeof(LoadPackImageDesigner), typeof(System.Drawing.Design.UITypeEditor))]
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
                // A null or blank name leaves Image as it was; in design mode the image is cleared
                // and the control repainted instead of loading from the pack.
                if (iconPackImg != null)
                {
                    if ((iconPackImg.Trim() != ""))
                    {
                        if (Params.DesignMode)
                        {
                            Image = null;
                            Invalidate(ClientRectangle, true);
                        }
                        else if (iconPackImg.Length != 0) Image = LoadResources.LoadPack.Images(iconPackImg);
                    }
                }
            }
        }
        #endregion
        #region Event

        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        [Browsable(true)]
        public event EventHandler DataChanged = null;  //--> HotModif
        #endregion

        private void VCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.UseVisualStyleBackColor = false;
            this.VisibleChanged += new System.EventHandler(this.VCheckBox_VisibleChanged);
        }

        /// <summary>
        /// Reading this has a side effect: it stores the current Visible value, and it returns true
        /// only when that value differs from the stored one and is true. Starting from false, the
        /// first read after the control is shown returns true; further reads return false until it
        /// has been hidden and shown again.
        /// </summary>
        protected bool TagVisible
        {
            // if false -> true set _Visible then return true
            // if true -> false  return false
            // if false -> false return false
            get
            {
                if (_TagVisible != this.Visible)
                {
                    _TagVisible = this.Visible;
                    return Visible;
                }
                else return false;
            }
        }
        private void VCheckBox_VisibleChanged(object sender, EventArgs e)
        {
            // The theme is applied on each hidden-to-visible change, and never in design mode.
            if (this.TagVisible && !Params.DesignMode) this.UpdateIU(null);
        }

        public virtual void UpdateIU(TemplateObjet.UserConfort UserConfort)
        {
            // Nothing changes in design mode, without user parameters, or when the theme has no
            // text colour.
            if (Params.DesignMode || CurrentUser.Params == null ||
                CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText == null) return;
            // With ColorFix set, the colours and font chosen in the designer are kept.
            if (!_Colorfix)
            {
                this.ForeColor = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
                this.Font = CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
                if (Appearance == Appearance.Normal) {
                    // With normal appearance, an empty caption gets a transparent background;
                    // otherwise the background is copied from Parent.
                    if (Text == "")
                        this.BackColor = System.Drawing.Color.Transparent;
                    else
                        this.BackColor = Parent.BackColor; 
                } else {
                    // Button appearance goes back to the system button background.
                    UseVisualStyleBackColor = true;
                    BackColor = Control.DefaultBackColor; 
                }
            }
        }

    }
}
