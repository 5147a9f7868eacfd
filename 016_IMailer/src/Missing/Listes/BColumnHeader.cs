namespace Listes
{
    public partial class BColumnHeader
    {
        /// <summary>
        /// Place of the column in its list, which is the place of its cells in a row's data; -1
        /// when it is in none.
        /// </summary>
        public int Index
        {
            get { return ListView == null ? -1 : ListView.Columns.IndexOf(this); }
        }
    }
}
