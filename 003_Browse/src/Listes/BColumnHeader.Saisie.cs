using System.ComponentModel;

namespace Listes
{
    public partial class BColumnHeader
    {
        /// <summary>
        /// True when the column's cells start with the row's check box (BListViewItem.Checked).
        /// </summary>
        [DefaultValue(false)]
        public bool CheckBox { get; set; }

        /// <summary>
        /// Editor of the column's cells: its key in the list's ControlSaisies (0: a text).
        /// </summary>
        [DefaultValue(0)]
        public int TypeSaisie { get; set; }

        /// <summary>
        /// Shows again a column hidden by Cacher.
        /// </summary>
        public void Montrer()
        {
            _Cache = false;
            Repaint();
        }
    }
}
