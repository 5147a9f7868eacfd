using System;
using System.Globalization;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Editeur d'une cellule (BListView.ControlSaisies, chosen by the column's TypeSaisie): a box
    /// over the cell whose text is read as a value of TypeDonnee (Donnee). Enter or leaving it
    /// validates, Escape drops the edit.
    /// </summary>
    public class ControlSaisie : TextBox
    {
        public ControlSaisie() : this(typeof(string))
        {
        }

        public ControlSaisie(Type TypeDonnee)
        {
            this.TypeDonnee = TypeDonnee;
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Type of the value edited.
        /// </summary>
        public Type TypeDonnee { get; private set; }

        /// <summary>
        /// The value typed; a FormatException when the text is not one of TypeDonnee.
        /// </summary>
        public virtual object Donnee
        {
            get { return Convert.ChangeType(Text, TypeDonnee, CultureInfo.CurrentCulture); }
            set { Text = Convert.ToString(value, CultureInfo.CurrentCulture); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
                (Parent as BListView)?.FermerSaisie(true);
            else if (e.KeyCode == Keys.Escape)
                (Parent as BListView)?.FermerSaisie(false);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            (Parent as BListView)?.FermerSaisie(true);
        }
    }
}
