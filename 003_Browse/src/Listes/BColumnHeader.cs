using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Parametre;
using RepCommon;
using TemplateObjet.ParamsControl;

namespace Listes
{
    /// <summary>
    /// Colonne d'une liste : its title and width, the fonts and colours of its header and cells,
    /// and how a cell's value becomes text, by its formatting procedure (procStyle) or else by
    /// FormatChamp. A column not shown is either NonVisible (the program or the user's settings
    /// leave it out) or hidden by Cacher (it starts hidden).
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public partial class BColumnHeader : Component, IDonneeTransform
    {
        private bool _NonVisible;
        private bool _Cache;
        private string _Text = "";
        private int _Width = 60;

        /// <summary>
        /// Raised when the user's settings are applied again (CurrentUser.AppliquerParams), so
        /// the columns that depend on them set their title and visibility anew.
        /// </summary>
        public event EventHandler Comportement;

        /// <summary>
        /// Raised by GetContextAffichage: the handler tells how the column and the columns that
        /// go with it are shown.
        /// </summary>
        public event EventHandler<ContextEventArgs> EvContextAffichage;

        public BColumnHeader()
        {
        }

        [Category("Apparence")]
        [DefaultValue("")]
        public string Text
        {
            get { return _Text; }
            set { _Text = value ?? ""; Repaint(); }
        }

        [Category("Apparence")]
        [DefaultValue(60)]
        public int Width
        {
            get { return _Width; }
            set { _Width = Math.Max(0, value); Repaint(); }
        }

        /// <summary>
        /// The list the column belongs to.
        /// </summary>
        [Browsable(false)]
        public BListView ListView { get; set; }

        /// <summary>
        /// Font and colour of the header's title; null and empty keep the list's.
        /// </summary>
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;

        /// <summary>
        /// Font and colour of the cells; null and empty keep the row's.
        /// </summary>
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; } = Color.Empty;

        /// <summary>
        /// Font of the cells of the selected row; null keeps ColFont.
        /// </summary>
        public Font SFont { get; set; }

        /// <summary>
        /// Icon of the icon pack drawn before the header's title; null or "" for none.
        /// </summary>
        public string IconPackImg { get; set; }

        /// <summary>
        /// Image of the header in its list's image list, when the host gives one.
        /// </summary>
        public int ImageIndex { get; set; }

        /// <summary>
        /// Margins of the cells' text: left (X), top (Y), right (Width) and bottom (Height).
        /// </summary>
        public Rectangle MargeColumn { get; set; } = Rectangle.Empty;

        /// <summary>
        /// How a value read as is is written and aligned.
        /// </summary>
        [DefaultValue(ColumnCasing.Default)]
        public ColumnCasing FormatChamp { get; set; } = ColumnCasing.Default;

        /// <summary>
        /// Formatting procedure of the cells; null to write the value as FormatChamp says.
        /// </summary>
        [Browsable(false)]
        public ProcStyle procStyle { get; set; }

        /// <summary>
        /// Tooltip of the header, "" for none.
        /// </summary>
        [DefaultValue("")]
        public string InfoToolTip { get; set; } = "";

        /// <summary>
        /// Free data of the column; AutoFormat keeps there the columns it adds with it.
        /// </summary>
        [Browsable(false)]
        public object ContextData { get; set; }

        /// <summary>
        /// Place where the column is shown, from 0 at the left; columns with the same place keep
        /// the order of the list's Columns. -1 until it is given or the column is added.
        /// </summary>
        [DefaultValue(-1)]
        public int PosIndex { get; set; } = -1;

        /// <summary>
        /// True when a click on the column's header sorts the rows by it.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoTrie { get; set; } = true;

        /// <summary>
        /// True when the user may edit the column's cells.
        /// </summary>
        [DefaultValue(true)]
        public bool ColonneEdit { get; set; } = true;

        /// <summary>
        /// True when the column is left out of the list.
        /// </summary>
        [DefaultValue(false)]
        public bool NonVisible
        {
            get { return _NonVisible; }
            set { _NonVisible = value; Repaint(); }
        }

        /// <summary>
        /// Hides the column; it is not shown until the user asks for it.
        /// </summary>
        public void Cacher()
        {
            _Cache = true;
            Repaint();
        }

        /// <summary>
        /// True once Cacher has hidden the column.
        /// </summary>
        public bool IsCacher()
        {
            return _Cache;
        }

        /// <summary>
        /// True when the column is drawn: neither NonVisible nor hidden.
        /// </summary>
        [Browsable(false)]
        public bool Affichee
        {
            get { return !_NonVisible && !_Cache; }
        }

        /// <summary>
        /// Raises Comportement.
        /// </summary>
        public void OnComportement()
        {
            Comportement?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// How the column and the columns that go with it are shown, as the EvContextAffichage
        /// handler tells; null when none answers.
        /// </summary>
        public int[] GetContextAffichage()
        {
            var e = new ContextEventArgs();
            EvContextAffichage?.Invoke(this, e);
            return e.ContextAffichage;
        }

        /// <summary>
        /// Alignment of the cells: numbers, prices and quantities to the right, pictograms and
        /// sizes centred, text to the left.
        /// </summary>
        [Browsable(false)]
        public HorizontalAlignment Alignement
        {
            get
            {
                switch (FormatChamp)
                {
                    case ColumnCasing.Numeric:
                    case ColumnCasing.QTE:
                    case ColumnCasing.QTE_DEC:
                    case ColumnCasing.PRIX:
                    case ColumnCasing.Percentage:
                    case ColumnCasing.Rate:
                        return HorizontalAlignment.Right;
                    case ColumnCasing.ccPicto:
                    case ColumnCasing.NTaille:
                        return HorizontalAlignment.Center;
                    default:
                        return HorizontalAlignment.Left;
                }
            }
        }

        /// <summary>
        /// Text of a cell of the column: its procStyle's, given the cell's Donnees (or its value
        /// alone), else the value written as FormatChamp says; then the case of FormatChamp.
        /// </summary>
        public string TexteCellule(BListViewSubItem Cellule)
        {
            if (Cellule == null)
                return "";
            IParamsValues user = CurrentUser.Params;
            string text;
            if (procStyle != null)
            {
                object[] reader = Cellule.Donnees as object[] ?? new object[] { Cellule.Donnees ?? Cellule.donnee };
                text = procStyle(user, this, reader) ?? "";
            }
            else
                text = Ecrire(Cellule.donnee, user);
            return Casse(text, user);
        }

        string Ecrire(object Valeur, IParamsValues User)
        {
            if (Valeur is object[])
                Valeur = ((object[])Valeur).Length > 0 ? ((object[])Valeur)[0] : null;
            if (Valeur == null || Valeur is DBNull)
                return "";
            CultureInfo culture = User != null && User.ProfilCulture != null ? User.ProfilCulture : CultureInfo.CurrentCulture;
            switch (FormatChamp)
            {
                case ColumnCasing.Numeric:
                    return Nombre(Valeur) is decimal n ? n.ToString("0", culture) : Valeur.ToString();
                case ColumnCasing.QTE:
                    return Nombre(Valeur) is decimal q ? q.ToString("N0", culture) : Valeur.ToString();
                case ColumnCasing.QTE_DEC:
                    return Nombre(Valeur) is decimal qd ? qd.ToString("N2", culture) : Valeur.ToString();
                case ColumnCasing.PRIX:
                    int decimals = User != null && User.LocalComportement != null ? User.LocalComportement.TailleDecimal : 2;
                    return Nombre(Valeur) is decimal p ? p.ToString("N" + decimals, culture) : Valeur.ToString();
                case ColumnCasing.Percentage:
                    return Nombre(Valeur) is decimal pc ? pc.ToString("N2", culture) + " %" : Valeur.ToString();
                case ColumnCasing.Rate:
                    return Nombre(Valeur) is decimal r ? (r * 100).ToString("N2", culture) + " %" : Valeur.ToString();
                case ColumnCasing.Date:
                    return Valeur is DateTime d ? d.ToString("d", culture) : Valeur.ToString();
                case ColumnCasing.ccDateTimeLongWithoutSecond:
                    return Valeur is DateTime dt ? dt.ToString(culture.DateTimeFormat.LongDatePattern + " " + culture.DateTimeFormat.ShortTimePattern, culture) : Valeur.ToString();
                default:
                    return Valeur is IFormattable f ? f.ToString(null, culture) : Valeur.ToString();
            }
        }

        string Casse(string Text, IParamsValues User)
        {
            CultureInfo culture = User != null && User.ProfilCulture != null ? User.ProfilCulture : CultureInfo.CurrentCulture;
            switch (FormatChamp)
            {
                case ColumnCasing.UpperCase:
                    return Text.ToUpper(culture);
                case ColumnCasing.MIN:
                    return Text.ToLower(culture);
                case ColumnCasing.FirstUpperCase:
                    return Text.Length == 0 ? Text : char.ToUpper(Text[0], culture) + Text.Substring(1);
                case ColumnCasing.VNCodeTrim:
                    return Text.Trim();
                default:
                    return Text;
            }
        }

        /// <summary>
        /// The value as a decimal when it is a number or a text of one, else null.
        /// </summary>
        static object Nombre(object Valeur)
        {
            if (Valeur is string s)
            {
                decimal parsed;
                return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed) ? (object)parsed : null;
            }
            try { return Convert.ToDecimal(Valeur, CultureInfo.InvariantCulture); }
            catch { return null; }
        }

        void Repaint()
        {
            ListView?.ColumnsChanged();
        }

        /// <summary>
        /// Place of the column in its list, which is the place of its cells in a row's data; -1
        /// when it is in none.
        /// </summary>
        public int Index
        {
            get { return ListView == null ? -1 : ListView.Columns.IndexOf(this); }
        }

        /// <summary>
        /// Alignment of the cells that a designer gives; the list draws them as Alignement says.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleLeft)]
        public ContentAlignment ColAlign { get; set; } = ContentAlignment.MiddleLeft;
    }
}
