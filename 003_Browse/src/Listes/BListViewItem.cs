namespace Listes
{
    /// <summary>
    /// Ligne d'une liste : one cell a column, in the order of the list's Columns, and the
    /// reference of the row it stands for.
    /// </summary>
    public partial class BListViewItem
    {
        /// <summary>
        /// The cells, one a column, then one more for the host (data[Columns.Count]).
        /// </summary>
        public BListViewSubItem[] data;

        /// <summary>
        /// Reference of the row (its SqlChampDeReference value, or the object a memory list shows).
        /// </summary>
        public object ChampDeReference;

        /// <summary>
        /// Extra values read for the row (a Browse's SqlAddColSelect), null when none.
        /// </summary>
        public object[] CustomData;

        /// <summary>
        /// Free for the host.
        /// </summary>
        public object Tag;

        public BListViewItem() : this(0)
        {
        }

        public BListViewItem(int NbColonnes)
        {
            data = new BListViewSubItem[NbColonnes + 1];
            for (int i = 0; i < data.Length; i++)
                data[i] = new BListViewSubItem();
        }

        /// <summary>
        /// Place of the row in its list, -1 when it is in none.
        /// </summary>
        public int Index { get; internal set; } = -1;

        /// <summary>
        /// Row of these cells.
        /// </summary>
        public BListViewItem(BListViewSubItem[] Cellules)
        {
            data = Cellules;
        }
    }
}
