/*
 * A TextBox that shows a gray italic placeholder (TextInterieur) while it is empty and enabled,
 * drops typed characters found in ForbidenChars, raises DataChanged on every text change, and lets
 * handlers cancel Tab and Enter. CalculText is the one place that decides whether
 * ControlStyles.UserPaint is on; only then does the OnPaint override draw the placeholder. It runs
 * when the placeholder is set, when the text changes, when focus leaves, and on theme updates. On
 * focus entry, UserPaint is switched back off so the native box paints itself while the user
 * types. UpdateIU reapplies the current user's theme font and input colour.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace MelnoBex
{
    public class VTextBox : TextBox, IHotModifiableCtrl, TemplateObjet.IUpdateIU
    {

        public void SelectToCorrect()
        {
            this.SelectAll();
        }


        /// <summary>
        /// Raises DataChanged in the same way the TextChanged handler does; does nothing when no
        /// handler is attached.
        /// </summary>
        public void OnDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        [Browsable(true)]
        public event EventHandler DataChanged = null;

        /// <summary>
        /// Null means no filtering; any char in the set is marked handled in KeyPress, so it never
        /// reaches the text.
        /// </summary>
        public HashSet<char> ForbidenChars = null;

        [Description("Autorise la modification manuelle de la couleur")]
        [Category("Comportement")]
        [Browsable(true)]
        public bool ForceColor
        {
            get { return _ForceColor; }
            set { _ForceColor = value; }
        }

        private bool _ForceColor = false;

        /// <summary>
        /// Toggles ControlStyles.SupportsTransparentBackColor, which the constructor turns off at
        /// start.
        /// </summary>
        public bool SupportTransparency
        {
            get { return _SupportTransparency; }
            set
            {
                _SupportTransparency = value;
                if (value)
                    SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                else
                    SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            }
        }

        private bool _SupportTransparency = false;

        /// <summary>
        /// Raised from ProcessCmdKey before normal handling; a handler that sets Cancel to true
        /// consumes the key, so focus does not move.
        /// </summary>
        [Description("Retourne ou définit l'événement se produisant après la frappe de la touche Tab")]
        [Category("Comportement")]
        [Browsable(true)]
        [DefaultValue(false)]

        public event System.EventHandler<EventArgTab> PressTabKey = null;

        /// <summary>
        /// Same as PressTabKey, but for the Return key.
        /// </summary>
        [Description("Retourne ou définit l'événement se produisant après la frappe de la touche Enter")]
        [Category("Comportement")]
        [Browsable(true)]
        [DefaultValue(false)]
        public event System.EventHandler<EventArgTab> PressTabEnter = null;


        [Description("Texte à l'interieur de la saisie")]
        [Category("Comportement")]
        [Browsable(true)]
        public string TextInterieur
        {
            get
            {
                return _TextInterieur;
            }
            set
            {
                _TextInterieur = value;
                CalculText();
            }
        }

        private string _TextInterieur = "";

        public VTextBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            // Runs after the double-buffer styles are on, so the control starts with no
            // transparent back colour and no text caching.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.CacheText, false);

            TextChanged += VTextBox_TextChanged;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Reached with a visible effect only while CalculText has UserPaint on. The hint is
            // vertically centred, left-aligned, unwrapped and confined to the clip rectangle.
            if (_TextInterieur != "" && Text == "" && this.Enabled)
            {
                Font f = new Font(this.Font, FontStyle.Italic);
                StringFormat s = new StringFormat();
                s.LineAlignment = StringAlignment.Center;
                s.Alignment = StringAlignment.Near;
                s.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
                e.Graphics.DrawString(_TextInterieur, f, new SolidBrush(Color.Gray), e.ClipRectangle, s);
            }
        }

        private void VTextBox_TextChanged(object sender, EventArgs e)
        {
            // UserPaint is recomputed before subscribers are told, so a handler sees the final
            // painting mode.
            CalculText();
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Enter += VTextBox_Enter;
            this.KeyPress += VTextBox_KeyPress;
            this.Leave += VTextBox_Leave;
            this.ResumeLayout(false);
        }

        public event EventHandler EvUpdateIU = null;

        /// <summary>
        /// Does nothing in design mode or when the user params or window font are missing.
        /// CalculText runs after the font change, then EvUpdateIU is raised.
        /// </summary>
        public virtual void UpdateIU(TemplateObjet.UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode == false & Parametre.CurrentUser.Params != null && Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
            {
                if (_ForceColor == false)
                    this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSaisie;
                this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
                CalculText();
                if (EvUpdateIU != null) EvUpdateIU(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers set Cancel to true to swallow the Tab or Enter key.
        /// </summary>
        public class EventArgTab : EventArgs
        {
            public bool Cancel = false;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The key is taken from the message's virtual-key code masked with Keys.KeyCode, not
            // from keyData, so modifiers are ignored: Shift+Tab also raises PressTabKey.
            Keys keys = (Keys)((int)msg.WParam & Convert.ToInt32(Keys.KeyCode));

            if (keys == Keys.Tab)
            {
                SendKeys.Flush();
                EventArgTab e = new EventArgTab();
                if (PressTabKey != null)
                    PressTabKey(this, e);
                if (e.Cancel == true)
                {
                    return true;
                }
            }
            if (keys == Keys.Return)
            {
                SendKeys.Flush();
                EventArgTab e = new EventArgTab();
                if (PressTabEnter != null)
                    PressTabEnter(this, e);
                if (e.Cancel == true)
                {
                    return true;
                }
            }
            // Keys not cancelled fall through to normal TextBox processing.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Focus entry while the placeholder mode is on: UserPaint goes off, and the font is
        /// reassigned via DefaultFont so the native control repaints. The new Font keeps only name
        /// and size, so a bold or italic style is dropped here.
        /// </summary>
        private void VTextBox_Enter(object sender, EventArgs e)
        {
            // Recalcule la couleur de fond qui peux etre changé avec le focus
            if (this.GetStyle(ControlStyles.UserPaint))
            {
                this.SetStyle(ControlStyles.UserPaint, false);
                Font f = this.Font;
                this.Font = DefaultFont;
                this.Font = new Font(f.Name, f.Size);
            }
        }

        private void VTextBox_Leave(object sender, EventArgs e)
        {
            // Restores placeholder painting if the user left the box empty.
            CalculText();
        }

        /// <summary>
        /// UserPaint is on only when a placeholder exists and Text is empty. With TextInterieur
        /// "Nom", Text "" turns it on and Text "a" turns it off. An empty placeholder always turns
        /// it off.
        /// </summary>
        private void CalculText()
        {

            if (_TextInterieur != "")
            {
                if (this.Text == "")
                {
                    this.SetStyle(ControlStyles.UserPaint, true);
                }
                else
                {
                    this.SetStyle(ControlStyles.UserPaint, false);
                }
            }
            else
            {
                this.SetStyle(ControlStyles.UserPaint, false);
            }
        }

        private void VTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (ForbidenChars != null)
            {
                if (ForbidenChars.Contains(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
