namespace Listes
{
    public partial class BListViewItem
    {
        /// <summary>
        /// Row of these cells.
        /// </summary>
        public BListViewItem(BListViewSubItem[] Cellules)
        {
            data = Cellules;
        }
    }
}
