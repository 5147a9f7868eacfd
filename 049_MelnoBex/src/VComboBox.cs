/*
 * Owner-drawn combo box that paints its drop-down list with alternating row colours and a
 * highlighted selection, and raises an event that can supply each item's displayed text.
 * InitializeComponent switches DrawMode to OwnerDrawFixed and wires DrawItem, DropDown and
 * VisibleChanged; SelectedValueChanged raises DataChanged. When the list is empty at drop-down
 * time, a translated placeholder item is added, and DrawItem removes it again after drawing it.
 * UpdateIU takes colours, font and item height from the current user's theme, and this is applied
 * each time the control goes from hidden to visible.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using TemplateObjet;
using Parametre;
using LoadResources;

namespace MelnoBex
{
    /// <summary>
    /// Contrôle de sélection modifié/amélioré
    /// </summary>
    public class VComboBox : ComboBox, IHotModifiableCtrl, IUpdateIU
    {
        #region Variables
        /// <summary>
        /// Colour of the selected item's frame; passed through Drawsplus.HLSSelect, it also gives
        /// that item's fill.
        /// </summary>
        public Color ColorSelectContour = SystemColors.Highlight;

        /// <summary>
        /// Default row colours, which UpdateIU replaces from the theme. When UneLigneSur2 is true,
        /// even rows use the first pair and odd rows the second.
        /// </summary>
        private Color Backligne1 = Color.FromArgb(220, 232, 255);
        private Color Foreligne1 = SystemColors.WindowText;
        private Color Backligne2 = SystemColors.Window;
        private Color Foreligne2 = SystemColors.WindowText;
        private bool UneLigneSur2 = true;

        /// <summary>
        /// Raised for each item as it is drawn. The text drawn is the Name field of the event data
        /// after handlers return, so a handler can replace it.
        /// </summary>
        public event EventHandler<EventName> EvChaine;
        #endregion

        public VComboBox() : base()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint| ControlStyles.OptimizedDoubleBuffer, true);

            InitializeComponent();

            SelectedValueChanged += VComboBox_SelectedValueChanged;
        }
        /// <summary>
        /// A change of selected value is reported as DataChanged.
        /// </summary>
        private void VComboBox_SelectedValueChanged(object sender, System.EventArgs e)
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
        public void SelectToCorrect() { }
        #region Pour hotmoded

        public void OnDataChanged()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
        #endregion
        #region Property

        [Description("Couleur de fond de la 1er ligne du browse")]
        [Category("Couleurs lignes")]
        [Browsable(true)]
        public virtual Color BackColor_ligne1
        {
            get
            {
                return Backligne1;
            }
            set
            {
                Backligne1 = value;
            }
        }

        [Description("Couleur d'écriture de la 1er ligne du browse")]
        [Category("Couleurs lignes")]
        [Browsable(true)]
        public virtual Color ForeColor_ligne1
        {
            get
            {
                return Foreligne1;
            }
            set
            {
                Foreligne1 = value;
            }
        }
        [Description("Couleur de fond de la 2eme ligne du browse")]
        [Category("Couleurs lignes")]
        [Browsable(true)]
        public virtual Color BackColor_ligne2
        {
            get
            {
                return Backligne2;
            }
            set
            {
                Backligne2 = value;
            }
        }

        [Description("Couleur d'écriture de la 2eme ligne du browse")]
        [Category("Couleurs lignes")]
        [Browsable(true)]
        public virtual Color ForeColor_ligne2
        {
            get
            {
                return Foreligne2;
            }
            set
            {
                Foreligne2 = value;
            }
        }

        [Description("Active une ligne de couleur sur 2")]
        [Category("Couleurs lignes")]
        [Browsable(true)]
        [DefaultValue(true)]
        public virtual bool UneLigneSur_2
        {
            get
            {
                return UneLigneSur2;
            }
            set
            {
                UneLigneSur2 = value;
            }
        }
        #endregion
        #region Event

        [Description("Evénement produit lorsque la valeur principale du contrôle change")]
        [Category("Polaris Event")]
        [Browsable(true)]
        public event EventHandler DataChanged = null;  //--> HotModif
        #endregion

        #region Dessin Liste
        private void InitializeComponent()
        {
            DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            VisibleChanged += new System.EventHandler(this.VComboBox_VisibleChanged);
            DrawItem += this.VComboBox_DrawItem;
            DropDown += this.VComboBox_DropDown;
        }

        private void VComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Skips the -1 index sent when there is no item to draw, and any index beyond the
            // list.
            if (e.Index < 0 || e.Index >= ((VComboBox)sender).Items.Count) return;
            Rectangle recSize = e.Bounds;

            System.Drawing.SolidBrush Sb_BackColor;
            System.Drawing.SolidBrush Sb_ForeColor;
            if (UneLigneSur_2)
            {
                // Bit test on the index: rows 0, 2 and 4 take the first colour pair, rows 1, 3 and
                // 5 the second.
                if ((e.Index & 1) == 0)
                {
                    Sb_BackColor = new System.Drawing.SolidBrush(BackColor_ligne1);
                    Sb_ForeColor = new System.Drawing.SolidBrush(ForeColor_ligne1);
                }
                else
                {
                    Sb_BackColor = new System.Drawing.SolidBrush(BackColor_ligne2);
                    Sb_ForeColor = new System.Drawing.SolidBrush(ForeColor_ligne2);
                }
            }
            else
            {
                // With alternation off, the colours the system supplies for the item's state are
                // used.
                Sb_BackColor = new System.Drawing.SolidBrush(e.BackColor);
                Sb_ForeColor = new System.Drawing.SolidBrush(e.ForeColor);
            }

            // Selected or hot-tracked items override the row background, so the alternation shows
            // only on other rows.
            if ((e.State & (DrawItemState.HotLight | DrawItemState.Selected)) != 0)
            {
                Sb_BackColor = new System.Drawing.SolidBrush(utilitaires.Drawsplus.HLSSelect(ColorSelectContour));

                // Fills the brush's background.
                // sender	Draw en cours
                // recSize	Position du control
                // brush	brush dont on utilise un brush
                e.Graphics.FillRectangle(Sb_BackColor, recSize);

                // The frame is one pixel smaller than the bounds because DrawRectangle covers
                // Width+1 by Height+1 pixels.
                Pen pen = new Pen(ColorSelectContour);
                // on déssine le contour de l'élement selectionné
                // Left	La coordonnée de x-d'axe gauche du rectangle.
                // Top	La coordonnée de l'axe y supérieur du rectangle.
                // Width	La largeur du rectangle.
                // Height	La hauteur du rectangle.
                e.Graphics.DrawRectangle(pen, recSize.Left, recSize.Top, recSize.Width - 1, recSize.Height - 1);
            }
            else
            {
                // on remplit le fond en fonction de son pair/impair
                e.Graphics.FillRectangle(Sb_BackColor, recSize);
            }

            // si la sélection ne permet d'avoir un text on utilise ce mode d'écriture
            StringFormat strFormat = new StringFormat();
            // Text stays on one line, is cut with an ellipsis when too wide, is centred
            // vertically, and an & shows as an underlined hotkey prefix.
            strFormat.Trimming = StringTrimming.EllipsisCharacter;
            strFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
            strFormat.LineAlignment = StringAlignment.Center;		// mettre ici le centrage voulu pour le text vertiCAl
            strFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;	// pour voir le & en sous jacent

            // pour l'affichage du text
            if (((VComboBox)sender).Items.Count > 0)
            {
                // The item's ToString is the default text, and EvChaine handlers receive it with
                // the item object. The text is then drawn at a fixed size of 9 in the item font's
                // family, whatever the control's own font size.
                EventName Name = new EventName(((VComboBox)sender).Items[e.Index], ((VComboBox)sender).Items[e.Index].ToString());
                if (EvChaine != null) EvChaine(this, Name);

                // Draws the string.
                // string text, Drw grphc
                // Font	La Font de la chaîne.
                // Brush	Un Brush qui détermine la couleur et le remplissage de texture de la chaîne.
                // RectangleF	La zone dans laquelle écrire.
                // Formatage StringFormat . Passez nullune référence StringFormat objet ( Nothing en Visual Basic) si vous ne souhaitez pas mettre en forme la chaîne.
                e.Graphics.DrawString(Name.Name, new Font(e.Font.FontFamily, 9), Sb_ForeColor, recSize, strFormat);
            }

            // After the placeholder from VComboBox_DropDown has been drawn, the list is emptied
            // again, so the next drop-down adds it afresh. A real item whose text equals the
            // translated placeholder also triggers this clear.
            if (((VComboBox)sender).Items[e.Index].ToString() == LoadResources.LoadPack.Translate("Aucun résultat"))
            {
                ((VComboBox)sender).Items.Clear();
            }
        }

        /// <summary>
        /// Besides adding the placeholder, this resets the cursor to the default one when the
        /// ClientRectangle test against Cursor.Position fails.
        /// </summary>
        private void VComboBox_DropDown(object sender, System.EventArgs e)
        {
            // An empty list gets the translated placeholder so the drop-down has one row to show.
            if (((VComboBox)sender).Items.Count == 0)
            {
                ((VComboBox)sender).Items.Add(LoadResources.LoadPack.Translate("Aucun résultat"));
            }
            // si le curseur n'est pas dans le rectancle client du contrôle ...
            if (!this.ClientRectangle.Contains(Cursor.Position))
            {
                // remet le curseur normal
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion
        /// <summary>
        /// Event data for EvChaine: the list item and the text to draw for it, both as public
        /// writable fields.
        /// </summary>
        public class EventName : EventArgs 
        {
            public string Name = "";
            public object Item = null;
            public EventName(object Item, string Name)
            {
                this.Item = Item;
                this.Name = Name;
            }
        }
        #region Gestion du visibilty
        private bool _TagVisible = false;
        /// <summary>
        /// Returns true only when Visible has changed to true since the last read, and stores the
        /// new value each time; a change to false is stored and returns false.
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
        private void VComboBox_VisibleChanged(object sender, System.EventArgs e)
        {
            // No design-mode test here; UpdateIU makes its own.
            if (this.TagVisible)
            {
                this.UpdateIU(null);
            }
        }
        #endregion
        #region  Gestion du UpdateIU
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            // Needs a theme font; in design mode or without user parameters nothing changes.
            if (!Params.DesignMode && CurrentUser.Params != null && CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
            {
                // Any exception while applying the theme is swallowed, and properties assigned
                // before it keep their new values.
                try
                {
                    // Only the font family follows the theme; the size is fixed at 8 and
                    // ItemHeight at 15 pixels.
                    this.Font = new Font(CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre.FontFamily, 8);
                    this.ItemHeight = 15;
                    this.BackColor_ligne1 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurLigne1;
                    this.BackColor_ligne2 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurLigne2;
                    this.UneLigneSur_2 = CurrentUser.Params.LocalComportement.Theme.ParamsUneligneSur2;
                    this.ColorSelectContour = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSelect;
                    // Both row colour pairs get the same text colour from the theme.
                    this.ForeColor_ligne1 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurEcriture;
                    this.ForeColor_ligne2 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurEcriture;
                    this.ForeColor = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
                }
                catch { }
            }
        }
        #endregion
    }
}
