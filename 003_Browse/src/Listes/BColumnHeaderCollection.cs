/*
 * Holds the columns of one BListView in cell order and tells that list whenever the set changes,
 * so every Add, AddRange, Remove and Clear ends in a ColumnsChanged call on the owner. Reads go
 * straight to the inner list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// Colonnes d'une liste, in the order their cells stand in each row. A column added takes
    /// the list as its ListView and, when it has none, the next display place (PosIndex).
    /// </summary>
    public class BColumnHeaderCollection : IEnumerable<BColumnHeader>
    {
        readonly BListView _Owner;
        readonly List<BColumnHeader> _Columns = new List<BColumnHeader>();

        internal BColumnHeaderCollection(BListView Owner)
        {
            _Owner = Owner;
        }

        public int Count
        {
            get { return _Columns.Count; }
        }

        public BColumnHeader this[int Index]
        {
            get { return _Columns[Index]; }
        }

        /// <summary>
        /// Gives a column without a place (PosIndex below zero) the next one: with two columns
        /// already, it gets 2. Returns its index in the list, which is its cell position, not its
        /// display place.
        /// </summary>
        public int Add(BColumnHeader Column)
        {
            if (Column.PosIndex < 0)
                Column.PosIndex = _Columns.Count;
            Column.ListView = _Owner;
            _Columns.Add(Column);
            _Owner.ColumnsChanged();
            return _Columns.Count - 1;
        }

        /// <summary>
        /// Adds one by one, so the owner is told once per column.
        /// </summary>
        public void AddRange(BColumnHeader[] Columns)
        {
            foreach (BColumnHeader column in Columns)
                Add(column);
        }

        public bool Contains(BColumnHeader Column)
        {
            return _Columns.Contains(Column);
        }

        public int IndexOf(BColumnHeader Column)
        {
            return _Columns.IndexOf(Column);
        }

        /// <summary>
        /// The owner is told only if the column was present.
        /// </summary>
        public void Remove(BColumnHeader Column)
        {
            if (_Columns.Remove(Column))
                _Owner.ColumnsChanged();
        }

        /// <summary>
        /// Tells the owner even when the list was already empty.
        /// </summary>
        public void Clear()
        {
            _Columns.Clear();
            _Owner.ColumnsChanged();
        }

        public IEnumerator<BColumnHeader> GetEnumerator()
        {
            return _Columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
