namespace Listes
{
    public partial class BListViewItem
    {
        /// <summary>
        /// Check state of the row, shown in the columns with a check box.
        /// </summary>
        public bool Checked;
    }
}
