using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;
using Parametre;

namespace Listes
{
    /// <summary>
    /// Liste en grille : a header of columns (BColumnHeader) and rows (BListViewItem) drawn in
    /// alternating colours, with one selected row. The user selects with the mouse or the arrow
    /// keys, sorts by clicking a header (when DoitOnTrier allows it), and creates, modifies or
    /// deletes rows through the buttons given to BCreer, BModifier and BSupprimer (or Insert,
    /// Enter and Delete), which raise EventCreation, EventModification and EventSuppression.
    /// </summary>
    public partial class BListView : Control
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);

        /// <summary>
        /// Raised when another row, or none, is selected.
        /// </summary>
        public event PSelectedIndexChanged SelectedIndexChanged;

        /// <summary>
        /// Raised when the user asks for a new row, an existing one to be modified, or deleted.
        /// </summary>
        public event EventData EventCreation;
        public event EventData EventModification;
        public event EventData EventSuppression;

        private readonly VScrollBar _Scroll = new VScrollBar();
        private int _SelectedIndex = -1;
        private int _HotIndex = -1;
        private BColumnHeader _TriColonne;
        private bool _TriDescendant;
        private int _Tailleligne = 18;
        private int _TailleHeader = 20;
        private bool _HeaderVisible = true;
        private readonly Dictionary<string, IListBouton> _Boutons = new Dictionary<string, IListBouton>();
        private readonly HashSet<BListViewItem> _Multi = new HashSet<BListViewItem>();

        public BListView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Columns = new BColumnHeaderCollection(this);
            Items = new BListViewItemCollection(this);
            // Styles 0 and 1 are the row's own look and the disabled look; a host's styles start
            // at 2.
            StyleCase = new BStyleCollection { new BStyle(), new BStyle { ForeColor = SystemColors.GrayText } };
            BackColor = SystemColors.Window;
            _Scroll.Dock = DockStyle.Right;
            _Scroll.Visible = false;
            _Scroll.ValueChanged += (s, e) => Invalidate();
            Controls.Add(_Scroll);
            CurrentUser.EventLoad += CurrentUser_EventLoad;
        }

        #region Contenu

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BColumnHeaderCollection Columns { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BListViewItemCollection Items { get; private set; }

        /// <summary>
        /// Looks the cells may take (BListViewSubItem.Apparence).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BStyleCollection StyleCase { get; private set; }

        #endregion

        #region Apparence

        public Color BackColor_ligne1 { get; set; } = Color.FromArgb(220, 232, 255);
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; } = Color.FromArgb(233, 242, 250);
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; } = Color.FromArgb(189, 219, 248);

        /// <summary>
        /// Flat look: no grid lines between the cells.
        /// </summary>
        public bool Metro { get; set; }

        /// <summary>
        /// Height of a row, in pixels; with TailleLigneAuto, the font's height instead.
        /// </summary>
        public int Tailleligne
        {
            get { return TailleLigneAuto ? Font.Height + 4 : _Tailleligne; }
            set { _Tailleligne = Math.Max(1, value); ItemsChanged(); }
        }

        public bool TailleLigneAuto { get; set; }

        public int TailleHeader
        {
            get { return _TailleHeader; }
            set { _TailleHeader = Math.Max(0, value); ItemsChanged(); }
        }

        /// <summary>
        /// Height of the band above the header that groups columns; lists here have none.
        /// </summary>
        public int TailleSupHeader { get; set; } = 20;

        public bool HeaderVisible
        {
            get { return _HeaderVisible; }
            set { _HeaderVisible = value; ItemsChanged(); }
        }

        /// <summary>
        /// True when clicking a header sorts the rows by that column.
        /// </summary>
        public bool HeaderCliquable { get; set; } = true;

        /// <summary>
        /// True when the user may move the columns.
        /// </summary>
        public bool ColumnMove { get; set; } = true;

        /// <summary>
        /// True when the entry form opens in its own window rather than in the host.
        /// </summary>
        public bool FenetrePop { get; set; }

        /// <summary>
        /// Column holding a tree, and the level whose rows may be selected; lists here are flat.
        /// </summary>
        public BColumnHeader TreeColumn { get; set; }
        public int SelectNiveauTree { get; set; }

        /// <summary>
        /// Type name of the entry form the host opens for a row ("Namespace.Form, Assembly"); ""
        /// for none.
        /// </summary>
        public string TypeFormSaisie { get; set; } = "";

        /// <summary>
        /// True when the list reads its rows again as soon as the data change.
        /// </summary>
        public bool ActiveLecture { get; set; }

        #endregion

        #region Boutons

        /// <summary>
        /// Buttons the list drives: enabled as the selection allows, their clicks raise the
        /// list's events (BCreer: EventCreation, BModifier: EventModification, BSupprimer:
        /// EventSuppression). BSelect, BClone and BLien are enabled with a selection.
        /// </summary>
        public IListBouton BCreer { get { return GetBouton("BCreer"); } set { SetBouton("BCreer", value, (s, e) => Creer()); } }
        public IListBouton BModifier { get { return GetBouton("BModifier"); } set { SetBouton("BModifier", value, (s, e) => Modifier()); } }
        public IListBouton BSupprimer { get { return GetBouton("BSupprimer"); } set { SetBouton("BSupprimer", value, (s, e) => Supprimer()); } }
        public IListBouton BSelect { get { return GetBouton("BSelect"); } set { SetBouton("BSelect", value, null); } }
        public IListBouton BClone { get { return GetBouton("BClone"); } set { SetBouton("BClone", value, null); } }
        public IListBouton BLien { get { return GetBouton("BLien"); } set { SetBouton("BLien", value, null); } }

        IListBouton GetBouton(string Name)
        {
            IListBouton bouton;
            return _Boutons.TryGetValue(Name, out bouton) ? bouton : null;
        }

        void SetBouton(string Name, IListBouton Bouton, EventHandler Click)
        {
            IListBouton old = GetBouton(Name);
            if (old != null && Click != null)
                old.Click -= Click;
            _Boutons.Remove(Name);
            if (Bouton == null)
                return;
            _Boutons[Name] = Bouton;
            if (Click != null)
                Bouton.Click += Click;
            ActualiseBoutons();
        }

        void ActualiseBoutons()
        {
            bool selection = SelectValide();
            foreach (KeyValuePair<string, IListBouton> b in _Boutons)
                b.Value.Enabled = b.Key == "BCreer" || selection;
        }

        /// <summary>
        /// Asks for a new row: raises EventCreation.
        /// </summary>
        public void Creer()
        {
            EventCreation?.Invoke(this, new BrowseEventDataArgs(true, null));
        }

        /// <summary>
        /// Asks for the selected row to be modified: raises EventModification; nothing without a
        /// selection.
        /// </summary>
        public void Modifier()
        {
            if (SelectValide())
                EventModification?.Invoke(this, new BrowseEventDataArgs(false, ChampDeReference));
        }

        /// <summary>
        /// Question asked before one row, or several ({0}: how many), are deleted; "" to ask
        /// nothing.
        /// </summary>
        [DefaultValue("")]
        public string ChaineMessage { get; set; } = "";
        [DefaultValue("")]
        public string ChaineMessageMulti { get; set; } = "";

        /// <summary>
        /// Asks for the selected row to be deleted: raises EventSuppression once the user agreed
        /// to the question, if any; nothing without a selection.
        /// </summary>
        public void Supprimer()
        {
            if (!SelectValide())
                return;
            int n = GetMultiSelect().Count;
            string question = n > 1 ? string.Format(ChaineMessageMulti, n) : ChaineMessage;
            if (question != "" && MessageBox.Show(FindForm(), question, LoadPack.Translate("Suppression"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            EventSuppression?.Invoke(this, new BrowseEventDataArgs(false, ChampDeReference));
        }

        #endregion

        #region Sélection

        /// <summary>
        /// Place of the selected row, -1 for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                int index = value < 0 || value >= Items.Count ? -1 : value;
                if (index == _SelectedIndex)
                    return;
                _SelectedIndex = index;
                MontrerLigne(index);
                ActualiseBoutons();
                Invalidate();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Place of the selected row, -1 for none (as SelectedIndex).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Selected
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }

        /// <summary>
        /// True when the user may select several rows, adding or removing one with Ctrl+click.
        /// </summary>
        [DefaultValue(false)]
        public bool MultiSelect { get; set; }

        /// <summary>
        /// Rows selected, in the list's order: those chosen with Ctrl+click, else the selected
        /// row; none without a selection.
        /// </summary>
        public List<BListViewItem> GetMultiSelect()
        {
            var list = new List<BListViewItem>();
            foreach (BListViewItem item in Items)
                if ((MultiSelect && _Multi.Contains(item)) || item == SelectedItem)
                    list.Add(item);
            return list;
        }

        /// <summary>
        /// Extra value of a row (a Browse's SqlAddColSelect field of that place), null when none.
        /// </summary>
        public object GetCustomData(BListViewItem Item, int Index)
        {
            return Item != null && Item.CustomData != null && Index < Item.CustomData.Length ? Item.CustomData[Index] : null;
        }

        /// <summary>
        /// Shows the columns again after they changed.
        /// </summary>
        public virtual void RefreshColumns()
        {
            Invalidate();
        }

        [Browsable(false)]
        public BListViewItem SelectedItem
        {
            get { return SelectValide() ? Items[_SelectedIndex] : null; }
        }

        /// <summary>
        /// True when a row is selected.
        /// </summary>
        public bool SelectValide()
        {
            return _SelectedIndex >= 0 && _SelectedIndex < Items.Count;
        }

        /// <summary>
        /// Reference of the selected row, null without a selection.
        /// </summary>
        [Browsable(false)]
        public object ChampDeReference
        {
            get { return SelectValide() ? GetChampDeReference(SelectedItem) : null; }
        }

        /// <summary>
        /// Reference of a row of the list.
        /// </summary>
        public virtual object GetChampDeReference(BListViewItem Item)
        {
            return Item == null ? null : Item.ChampDeReference;
        }

        /// <summary>
        /// Reference of the row at that place, null for none.
        /// </summary>
        public object GetChampDeReference(int Index)
        {
            return Index >= 0 && Index < Items.Count ? GetChampDeReference(Items[Index]) : null;
        }

        #endregion

        #region Tri

        /// <summary>
        /// True when a click on a header sorts the rows; by default when HeaderCliquable.
        /// </summary>
        public virtual bool DoitOnTrier()
        {
            return HeaderCliquable;
        }

        /// <summary>
        /// Sorts the rows by a column, its text compared as a number when both are numbers;
        /// sorting again by the same column reverses the order. The selected row stays selected.
        /// </summary>
        public virtual void Trier(BColumnHeader Colonne)
        {
            int col = Columns.IndexOf(Colonne);
            if (col < 0)
                return;
            _TriDescendant = _TriColonne == Colonne && !_TriDescendant;
            _TriColonne = Colonne;
            BListViewItem selected = SelectedItem;
            Items.Sort((a, b) =>
            {
                int r = Comparer(Colonne.TexteCellule(Cellule(a, col)), Colonne.TexteCellule(Cellule(b, col)));
                return _TriDescendant ? -r : r;
            });
            _SelectedIndex = selected == null ? -1 : selected.Index;
            Invalidate();
        }

        /// <summary>
        /// Column the rows are sorted by and its direction; null when not sorted.
        /// </summary>
        [Browsable(false)]
        public BColumnHeader TriColonne { get { return _TriColonne; } }
        [Browsable(false)]
        public bool TriDescendant { get { return _TriDescendant; } }

        protected void SetTri(BColumnHeader Colonne, bool Descendant)
        {
            _TriColonne = Colonne;
            _TriDescendant = Descendant;
        }

        static int Comparer(string A, string B)
        {
            decimal da, db;
            if (decimal.TryParse(A.Replace(" ", "").Replace("\u00a0", ""), out da) && decimal.TryParse(B.Replace(" ", "").Replace("\u00a0", ""), out db))
                return da.CompareTo(db);
            return string.Compare(A, B, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Mise en page

        /// <summary>
        /// Columns drawn, by their place (PosIndex), then their order in Columns.
        /// </summary>
        public List<BColumnHeader> ColonnesAffichees()
        {
            var list = new List<BColumnHeader>();
            foreach (BColumnHeader c in Columns)
                if (c.Affichee)
                    list.Add(c);
            var order = new Dictionary<BColumnHeader, int>();
            for (int i = 0; i < Columns.Count; i++)
                order[Columns[i]] = i;
            list.Sort((a, b) => a.PosIndex != b.PosIndex ? a.PosIndex.CompareTo(b.PosIndex) : order[a].CompareTo(order[b]));
            return list;
        }

        int HauteurHeader { get { return HeaderVisible ? TailleHeader : 0; } }

        int LignesVisibles { get { return Math.Max(1, (ClientSize.Height - HauteurHeader) / Tailleligne); } }

        int Premiere { get { return _Scroll.Visible ? _Scroll.Value : 0; } }

        /// <summary>
        /// Row under a point of the client area, -1 for none.
        /// </summary>
        public int LigneA(Point Point)
        {
            if (Point.Y < HauteurHeader)
                return -1;
            int index = Premiere + (Point.Y - HauteurHeader) / Tailleligne;
            return index < Items.Count ? index : -1;
        }

        void MontrerLigne(int Index)
        {
            if (Index < 0 || !_Scroll.Visible)
                return;
            if (Index < _Scroll.Value)
                _Scroll.Value = Index;
            else if (Index >= _Scroll.Value + LignesVisibles)
                _Scroll.Value = Math.Min(_Scroll.Maximum, Index - LignesVisibles + 1);
        }

        internal void ColumnsChanged()
        {
            Invalidate();
        }

        internal void ItemsChanged()
        {
            _Multi.RemoveWhere(i => i.Index < 0 || i.Index >= Items.Count || Items[i.Index] != i);
            if (_SelectedIndex >= Items.Count)
            {
                _SelectedIndex = -1;
                ActualiseBoutons();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
            int overflow = Items.Count - LignesVisibles;
            _Scroll.Visible = overflow > 0;
            if (overflow > 0)
            {
                _Scroll.Minimum = 0;
                _Scroll.LargeChange = LignesVisibles;
                _Scroll.SmallChange = 1;
                _Scroll.Maximum = Items.Count - 1;
                if (_Scroll.Value > overflow)
                    _Scroll.Value = overflow;
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ItemsChanged();
        }

        #endregion

        #region Dessin

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            List<BColumnHeader> colonnes = ColonnesAffichees();
            int largeur = ClientSize.Width - (_Scroll.Visible ? _Scroll.Width : 0);
            int y = HauteurHeader;
            int hauteur = Tailleligne;
            for (int index = Premiere; index < Items.Count && y < ClientSize.Height; index++, y += hauteur)
                DessineLigne(g, Items[index], index, colonnes, y, hauteur, largeur);
            if (HeaderVisible)
                DessineHeader(g, colonnes, largeur);
        }

        void DessineHeader(Graphics g, List<BColumnHeader> Colonnes, int Largeur)
        {
            var rect = new Rectangle(0, 0, Largeur, TailleHeader);
            using (var fond = new SolidBrush(SystemColors.Control))
                g.FillRectangle(fond, rect);
            int x = 0;
            foreach (BColumnHeader c in Colonnes)
            {
                var cell = new Rectangle(x, 0, c.Width, TailleHeader);
                int decalage = 0;
                if (!string.IsNullOrEmpty(c.IconPackImg))
                {
                    Image icon = LoadPack.Images(c.IconPackImg, Math.Max(8, TailleHeader - 4));
                    if (icon != null)
                    {
                        g.DrawImage(icon, cell.X + 2, cell.Y + 2, TailleHeader - 4, TailleHeader - 4);
                        decalage = TailleHeader;
                    }
                }
                string titre = c.Text + (c == _TriColonne ? (_TriDescendant ? " \u25BC" : " \u25B2") : "");
                TextRenderer.DrawText(g, titre, c.Font ?? Font, new Rectangle(cell.X + 3 + decalage, cell.Y, cell.Width - 6 - decalage, cell.Height), c.ForeColor.IsEmpty ? ForeColor : c.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                using (var pen = new Pen(SystemColors.ControlDark))
                    g.DrawLine(pen, cell.Right - 1, cell.Top + 2, cell.Right - 1, cell.Bottom - 3);
                x += c.Width;
            }
            using (var pen = new Pen(SystemColors.ControlDark))
                g.DrawLine(pen, 0, TailleHeader - 1, Largeur, TailleHeader - 1);
        }

        void DessineLigne(Graphics g, BListViewItem Item, int Index, List<BColumnHeader> Colonnes, int Y, int Hauteur, int Largeur)
        {
            bool pair = Index % 2 == 0;
            bool selection = Index == _SelectedIndex || (MultiSelect && _Multi.Contains(Item));
            Color fond = selection ? ColorSelectFond : Index == _HotIndex ? ColorPreSelectFond : pair ? BackColor_ligne1 : BackColor_ligne2;
            Color texte = Enabled ? (pair ? ForeColor_ligne1 : ForeColor_ligne2) : ColorDisable;
            var ligne = new Rectangle(0, Y, Largeur, Hauteur);
            using (var brush = new SolidBrush(fond))
                g.FillRectangle(brush, ligne);
            int x = 0;
            foreach (BColumnHeader c in Colonnes)
            {
                var cell = new Rectangle(x, Y, c.Width, Hauteur);
                BListViewSubItem sub = Cellule(Item, Columns.IndexOf(c));
                DessineCellule(g, c, sub, DessineCoche(g, c, Item, cell), fond, texte, selection);
                if (!Metro)
                    using (var pen = new Pen(ColorGrille))
                        g.DrawLine(pen, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
                x += c.Width;
            }
            if (!Metro)
                using (var pen = new Pen(ColorGrille))
                    g.DrawLine(pen, 0, ligne.Bottom - 1, Largeur, ligne.Bottom - 1);
            if (selection)
                using (var pen = new Pen(ColorSelectContour))
                    g.DrawRectangle(pen, 0, Y, Largeur - 1, Hauteur - 1);
        }

        void DessineCellule(Graphics g, BColumnHeader Colonne, BListViewSubItem Sub, Rectangle Cell, Color Fond, Color Texte, bool Selection)
        {
            if (Sub == null)
                return;
            BStyle style = Sub.Apparence > 0 && Sub.Apparence < StyleCase.Count ? StyleCase[Sub.Apparence] : null;
            if (style != null && !style.BackColor.IsEmpty && !Selection)
                using (var brush = new SolidBrush(style.BackColor))
                    g.FillRectangle(brush, Cell);
            Rectangle marge = Colonne.MargeColumn;
            var zone = new Rectangle(Cell.X + 2 + marge.X, Cell.Y + marge.Y, Cell.Width - 4 - marge.X - marge.Width, Cell.Height - marge.Y - marge.Height);
            if (style != null && style.Image != null)
            {
                Size size = style.Image.Size;
                if (size.Height > zone.Height)
                    size = new Size(size.Width * zone.Height / Math.Max(1, size.Height), zone.Height);
                g.DrawImage(style.Image, zone.X, zone.Y + (zone.Height - size.Height) / 2, size.Width, size.Height);
                zone = new Rectangle(zone.X + size.Width + 2, zone.Y, Math.Max(0, zone.Width - size.Width - 2), zone.Height);
            }
            if (Colonne.FormatChamp == RepCommon.ColumnCasing.ccPicto)
            {
                string nom = Colonne.TexteCellule(Sub);
                Image picto = nom == "" ? null : LoadPack.Images(nom, Math.Max(8, zone.Height - 2));
                if (picto != null)
                    g.DrawImage(picto, zone.X + (zone.Width - picto.Width) / 2, zone.Y + (zone.Height - picto.Height) / 2);
                return;
            }
            Font font = (Selection ? Colonne.SFont : null) ?? (style != null ? style.Font : null) ?? Colonne.ColFont ?? Font;
            Color couleur = style != null && !style.ForeColor.IsEmpty ? style.ForeColor : !Colonne.ColForeColor.IsEmpty && Enabled ? Colonne.ColForeColor : Texte;
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
            if (Colonne.Alignement == HorizontalAlignment.Right)
                flags |= TextFormatFlags.Right;
            else if (Colonne.Alignement == HorizontalAlignment.Center)
                flags |= TextFormatFlags.HorizontalCenter;
            TextRenderer.DrawText(g, Colonne.TexteCellule(Sub), font, zone, couleur, flags);
        }

        static BListViewSubItem Cellule(BListViewItem Item, int Colonne)
        {
            return Colonne >= 0 && Item.data != null && Colonne < Item.data.Length ? Item.data[Colonne] : null;
        }

        /// <summary>
        /// Text shown in a cell of a row, "" when the row has no cell for the column.
        /// </summary>
        public string TexteCellule(BListViewItem Item, BColumnHeader Colonne)
        {
            return Colonne.TexteCellule(Cellule(Item, Columns.IndexOf(Colonne)));
        }

        #endregion

        #region Souris et clavier

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button != MouseButtons.Left)
                return;
            if (HeaderVisible && e.Y < TailleHeader)
            {
                BColumnHeader colonne = ColonneA(e.X);
                if (colonne != null && colonne.AutoTrie && DoitOnTrier())
                    Trier(colonne);
                return;
            }
            int index = LigneA(e.Location);
            if (index < 0)
                return;
            if (MultiSelect && (ModifierKeys & Keys.Control) != 0)
            {
                if (SelectedItem != null)
                    _Multi.Add(SelectedItem);
                if (!_Multi.Remove(Items[index]))
                    _Multi.Add(Items[index]);
            }
            else
                _Multi.Clear();
            SelectedIndex = index;
            Invalidate();
            SaisieClic(index, e.X);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left && LigneA(e.Location) >= 0)
                Modifier();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int hot = LigneA(e.Location);
            if (hot != _HotIndex)
            {
                _HotIndex = hot;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _HotIndex = -1;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!_Scroll.Visible)
                return;
            int value = _Scroll.Value - Math.Sign(e.Delta) * 3;
            _Scroll.Value = Math.Max(0, Math.Min(Items.Count - LignesVisibles, value));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Home:
                case Keys.End:
                case Keys.PageUp:
                case Keys.PageDown:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (Items.Count == 0)
                return;
            switch (e.KeyCode)
            {
                case Keys.Down: SelectedIndex = Math.Min(Items.Count - 1, _SelectedIndex + 1); break;
                case Keys.Up: SelectedIndex = Math.Max(0, _SelectedIndex - 1); break;
                case Keys.Home: SelectedIndex = 0; break;
                case Keys.End: SelectedIndex = Items.Count - 1; break;
                case Keys.PageDown: SelectedIndex = Math.Min(Items.Count - 1, _SelectedIndex + LignesVisibles); break;
                case Keys.PageUp: SelectedIndex = Math.Max(0, _SelectedIndex - LignesVisibles); break;
                case Keys.Enter: Modifier(); break;
                case Keys.Insert: Creer(); break;
                case Keys.Delete: Supprimer(); break;
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Column drawn at an abscissa of the client area, null for none.
        /// </summary>
        public BColumnHeader ColonneA(int X)
        {
            int x = 0;
            foreach (BColumnHeader c in ColonnesAffichees())
            {
                if (X >= x && X < x + c.Width)
                    return c;
                x += c.Width;
            }
            return null;
        }

        #endregion

        private void CurrentUser_EventLoad(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            foreach (BColumnHeader c in Columns)
                c.OnComportement();
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CurrentUser.EventLoad -= CurrentUser_EventLoad;
                foreach (ControlSaisie saisie in ControlSaisies.Values)
                    saisie.Dispose();
            }
            base.Dispose(disposing);
        }

        private int _Updates;

        /// <summary>
        /// Stops drawing the list until EndUpdate, while many rows change.
        /// </summary>
        public void BeginUpdate()
        {
            if (_Updates++ == 0)
                SuspendLayout();
        }

        public void EndUpdate()
        {
            if (_Updates > 0 && --_Updates == 0)
            {
                ResumeLayout();
                Invalidate();
            }
        }
    }
}
