using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Saisie dans la liste : with SaisieBox, a click on a cell of a column that allows editing
    /// (ColonneEdit) opens a box over the cell; Enter or leaving the box validates the text,
    /// Escape drops it. A click on the box of a CheckBox column ticks or unticks its row. Each
    /// validated change raises ValideEdit, whose handler writes it into the row's data.
    /// </summary>
    public partial class BListView
    {
        public delegate void PEdit(object sender, EventArgsEdit e);

        /// <summary>
        /// Raised for a cell whose value was changed by the user (e.Valeur: the text typed, or
        /// the new check state of the row).
        /// </summary>
        public event PEdit ValideEdit;

        /// <summary>
        /// Raised just before a cell's editor opens, so that the host may choose the column's
        /// editor for that row (BColumnHeader.TypeSaisie).
        /// </summary>
        public event PEdit CanEditLine;

        /// <summary>
        /// Editors of the cells, by the columns' TypeSaisie: 0 a text, 1 a whole number; a host
        /// adds its own.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<int, ControlSaisie> ControlSaisies { get; } = new Dictionary<int, ControlSaisie>
        {
            { 0, new ControlSaisie(typeof(string)) },
            { 1, new ControlSaisie(typeof(int)) },
        };

        /// <summary>
        /// Column of the cell edited last, -1 for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ColSelect { get; set; } = -1;

        private ControlSaisie _Saisie;
        private int _SaisieLigne = -1;
        private int _SaisieColonne = -1;

        /// <summary>
        /// True when the cells of the editable columns are edited in place.
        /// </summary>
        [DefaultValue(false)]
        public bool SaisieBox { get; set; }

        /// <summary>
        /// True when the list shows personal data (the host may mask it); nothing changes here.
        /// </summary>
        [DefaultValue(false)]
        public bool isRGPD { get; set; }

        /// <summary>
        /// Gives a cell of a row a new value as the user would: the check state of the row for
        /// a CheckBox column, else the cell's value; raises ValideEdit, then repaints. Nothing when
        /// the list has no in-place editing, or the column does not allow it.
        /// </summary>
        public void ValiderSaisie(int Ligne, int Colonne, object Valeur)
        {
            if (!SaisieBox || Ligne < 0 || Ligne >= Items.Count || Colonne < 0 || Colonne >= Columns.Count)
                return;
            BColumnHeader colonne = Columns[Colonne];
            BListViewItem item = Items[Ligne];
            if (colonne.CheckBox)
                item.Checked = Convert.ToBoolean(Valeur);
            else if (colonne.ColonneEdit)
                item.data[Colonne].donnee = Valeur;
            else
                return;
            ValideEdit?.Invoke(this, new EventArgsEdit(Ligne, Colonne, Valeur));
            Invalidate();
        }

        /// <summary>
        /// Opens the box over a cell of an editable column, holding the cell's text.
        /// </summary>
        public void EditerCellule(int Ligne, int Colonne)
        {
            FermerSaisie(true);
            if (!SaisieBox || Ligne < 0 || Ligne >= Items.Count || Colonne < 0 || Colonne >= Columns.Count)
                return;
            BColumnHeader colonne = Columns[Colonne];
            if (!colonne.ColonneEdit || colonne.CheckBox || !colonne.Affichee)
                return;
            CanEditLine?.Invoke(this, new EventArgsEdit(Ligne, Colonne, null));
            ColSelect = Colonne;
            int x = 0;
            foreach (BColumnHeader c in ColonnesAffichees())
            {
                if (c == colonne)
                    break;
                x += c.Width;
            }
            _SaisieLigne = Ligne;
            _SaisieColonne = Colonne;
            ControlSaisie editeur;
            _Saisie = ControlSaisies.TryGetValue(colonne.TypeSaisie, out editeur) ? editeur : ControlSaisies[0];
            _Saisie.Font = Font;
            _Saisie.Text = TexteCellule(Items[Ligne], colonne);
            _Saisie.Bounds = new Rectangle(x, HauteurHeader + (Ligne - Premiere) * Tailleligne, colonne.Width, Tailleligne);
            Controls.Add(_Saisie);
            _Saisie.Focus();
        }

        /// <summary>
        /// Closes the box, its text validated (Valider) or dropped.
        /// </summary>
        public void FermerSaisie(bool Valider)
        {
            ControlSaisie saisie = _Saisie;
            if (saisie == null)
                return;
            _Saisie = null;
            Controls.Remove(saisie);
            object valeur;
            if (Valider && saisie.Text != TexteCellule(Items[_SaisieLigne], Columns[_SaisieColonne]))
            {
                // A text that is not a value of the editor's type is dropped.
                try { valeur = saisie.Donnee; }
                catch (FormatException) { return; }
                ValiderSaisie(_SaisieLigne, _SaisieColonne, valeur);
            }
        }

        /// <summary>
        /// Closes the open editor, if any, dropping what was typed.
        /// </summary>
        public void AnnuleSaisie()
        {
            FermerSaisie(false);
        }

        /// <summary>
        /// Click on a row at X: ticks or unticks the row on the box of a CheckBox column, or opens
        /// the box of an editable cell.
        /// </summary>
        void SaisieClic(int Ligne, int X)
        {
            if (!SaisieBox)
                return;
            BColumnHeader colonne = ColonneA(X);
            if (colonne == null)
                return;
            int index = Columns.IndexOf(colonne);
            if (colonne.CheckBox)
            {
                int debut = 0;
                foreach (BColumnHeader c in ColonnesAffichees())
                {
                    if (c == colonne)
                        break;
                    debut += c.Width;
                }
                if (X < debut + Tailleligne)
                    ValiderSaisie(Ligne, index, !Items[Ligne].Checked);
            }
            else
                EditerCellule(Ligne, index);
        }

        /// <summary>
        /// Draws the row's check box at the left of a cell of a CheckBox column; gives the rest
        /// of the cell for its text.
        /// </summary>
        Rectangle DessineCoche(Graphics g, BColumnHeader Colonne, BListViewItem Item, Rectangle Cell)
        {
            if (!Colonne.CheckBox)
                return Cell;
            int taille = Math.Min(13, Cell.Height - 2);
            var boite = new Rectangle(Cell.X + 2, Cell.Y + (Cell.Height - taille) / 2, taille, taille);
            ControlPaint.DrawCheckBox(g, boite, Item.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Normal | ButtonState.Flat);
            return new Rectangle(Cell.X + taille + 4, Cell.Y, Math.Max(0, Cell.Width - taille - 4), Cell.Height);
        }
    }
}
