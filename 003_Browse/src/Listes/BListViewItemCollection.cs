/*
 * Keeps the rows of a list in order and keeps each row's Index equal to its position, setting it
 * to -1 when the row leaves. Every change ends in ItemsChanged on the owning BListView. That call
 * is skipped when there is no owner, as for a standalone set of rows built from a sequence.
 * Insert, removal, Sort and Swap all go through Renumber, which rewrites every Index and then
 * notifies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// Lignes d'une liste, in the order they are shown. Every change repaints the list.
    /// </summary>
    public class BListViewItemCollection : IEnumerable<BListViewItem>
    {
        readonly BListView _Owner;
        readonly List<BListViewItem> _Items = new List<BListViewItem>();

        internal BListViewItemCollection(BListView Owner)
        {
            _Owner = Owner;
        }

        /// <summary>
        /// Rows not shown by any list (those a Browse has just read).
        /// </summary>
        public BListViewItemCollection(IEnumerable<BListViewItem> Items) : this((BListView)null)
        {
            AddRange(Items);
        }

        public int Count
        {
            get { return _Items.Count; }
        }

        public BListViewItem this[int Index]
        {
            get { return _Items[Index]; }
        }

        /// <summary>
        /// Only the new row needs an Index, since nothing before it moves.
        /// </summary>
        public int Add(BListViewItem Item)
        {
            _Items.Add(Item);
            Item.Index = _Items.Count - 1;
            _Owner?.ItemsChanged();
            return Item.Index;
        }

        /// <summary>
        /// Numbers each row as it is appended and notifies once at the end, not once per row.
        /// </summary>
        public void AddRange(IEnumerable<BListViewItem> Items)
        {
            foreach (BListViewItem item in Items)
            {
                _Items.Add(item);
                item.Index = _Items.Count - 1;
            }
            _Owner?.ItemsChanged();
        }

        /// <summary>
        /// Every row after Index shifts by one, so all are renumbered.
        /// </summary>
        public void Insert(int Index, BListViewItem Item)
        {
            _Items.Insert(Index, Item);
            Renumber();
        }

        public void RemoveAt(int Index)
        {
            // Marked before removal so the detached row no longer claims a place.
            _Items[Index].Index = -1;
            _Items.RemoveAt(Index);
            Renumber();
        }

        public void Remove(BListViewItem Item)
        {
            int index = _Items.IndexOf(Item);
            if (index >= 0)
                RemoveAt(index);
        }

        public int IndexOf(BListViewItem Item)
        {
            return _Items.IndexOf(Item);
        }

        public void Clear()
        {
            foreach (BListViewItem item in _Items)
                item.Index = -1;
            _Items.Clear();
            _Owner?.ItemsChanged();
        }

        /// <summary>
        /// Puts the rows in a new order, the same rows.
        /// </summary>
        internal void Sort(Comparison<BListViewItem> Comparison)
        {
            // Sorts a copy and only then replaces the contents, so the list is never left half
            // sorted.
            var sorted = new List<BListViewItem>(_Items);
            // A stable sort, so equal rows keep their order.
            int n = 0;
            var rank = new Dictionary<BListViewItem, int>();
            foreach (BListViewItem item in sorted)
                rank[item] = n++;
            // Ties fall back to the position before sorting: two rows the comparison finds equal,
            // at places 0 and 3, stay in that order, which List.Sort alone does not promise.
            sorted.Sort((a, b) => { int r = Comparison(a, b); return r != 0 ? r : rank[a].CompareTo(rank[b]); });
            _Items.Clear();
            _Items.AddRange(sorted);
            Renumber();
        }

        /// <summary>
        /// Swaps two rows, as a reordering by the user does.
        /// </summary>
        internal void Swap(int First, int Second)
        {
            BListViewItem item = _Items[First];
            _Items[First] = _Items[Second];
            _Items[Second] = item;
            Renumber();
        }

        /// <summary>
        /// Rewrites every Index on each call, so its cost grows with the row count.
        /// </summary>
        void Renumber()
        {
            for (int i = 0; i < _Items.Count; i++)
                _Items[i].Index = i;
            _Owner?.ItemsChanged();
        }

        public IEnumerator<BListViewItem> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
