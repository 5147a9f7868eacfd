namespace MelnoBex
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using System.Collections.Generic;

    /// <summary>
    /// Typed list of VRetractGroupBouton. CollectionChanged is raised only by AddRange, Remove and
    /// RemoveAt. Add, Insert, Clear, SetRange and Sort change the list silently.
    /// </summary>
    public class VRetractGroupButtonCollection : CollectionBase
    {
        public event EventHandler CollectionChanged = null;

        /// <summary>
        /// Initializes a new empty collection.
        /// </summary>
        public VRetractGroupButtonCollection()
        {
            // empty
        }

        /// <summary>
        /// Initializes a new empty collection for the given group.
        /// </summary>
        public VRetractGroupButtonCollection(VRetractGroup2 listParent)
        {
            // empty
        }

        /// <summary>
        /// Gets the button at the specified index.
        /// </summary>
        public virtual VRetractGroupBouton this[int index]
        {
            get
            {
                // Casts the stored item. An index outside 0..Count - 1 throws
                // ArgumentOutOfRangeException.
                return (VRetractGroupBouton)List[index];
            }
        }


        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public virtual int Add(VRetractGroupBouton value)
        {
            // Goes through CollectionBase's validation, which throws on null, but raises no
            // CollectionChanged.
            return List.Add(value);
        }

        /// <summary>
        /// Adds the elements of the specified array to the end of the collection.
        /// </summary>
        public virtual void AddRange(VRetractGroupBouton[] value)
        {
            // Items are added one at a time, and the event fires once after the loop. If an add
            // throws, the earlier items stay and no event is raised. A null array throws before
            // any add.
            for (int i = 0; i < value.Length; i++)
                List.Add(value[i]);

            if (CollectionChanged != null) CollectionChanged.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Returns the index of the first occurrence of the specified button.
        /// </summary>
        public virtual int IndexOf(VRetractGroupBouton value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Returns the index of the first occurrence of the specified button, starting at the given index.
        /// </summary>
        public virtual int IndexOf(VRetractGroupBouton value, int startIndex)
        {
            // InnerList searches bypass CollectionBase's hooks. A startIndex beyond Count throws
            // ArgumentOutOfRangeException.
            return InnerList.IndexOf(value, startIndex);
        }

        /// <summary>
        /// Returns the index of the first occurrence of the specified button within the given range.
        /// </summary>
        public virtual int IndexOf(VRetractGroupBouton value, int startIndex, int count)
        {
            return InnerList.IndexOf(value, startIndex, count);
        }


        /// <summary>
        /// Returns an ArrayList holding the elements of the specified range.
        /// </summary>
        public virtual ArrayList GetRange(int index, int count)
        {
            // ArrayList.GetRange returns a view over this list, not a copy. Adding to or removing
            // from the collection invalidates the view.
            return InnerList.GetRange(index, count);
        }

        /// <summary>
        /// Inserts an items into the collection at the specified index.
        /// </summary>
        public virtual void Insert(int index, VRetractGroupBouton value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Returns the index of the last occurrence of the specified button.
        /// </summary>
        public virtual int LastIndexOf(VRetractGroupBouton value)
        {
            return InnerList.LastIndexOf(value);
        }

        /// <summary>
        /// Returns the index of the last occurrence of the specified button, searching back from the given index.
        /// </summary>
        public virtual int LastIndexOf(VRetractGroupBouton value, int startIndex)
        {
            // Searches backwards from startIndex toward index 0.
            return InnerList.LastIndexOf(value, startIndex);
        }

        /// <summary>
        /// Returns the index of the last occurrence of the specified button within the given range.
        /// </summary>
        public virtual int LastIndexOf(VRetractGroupBouton value, int startIndex, int count)
        {
            return InnerList.LastIndexOf(value, startIndex, count);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the collection.
        /// </summary>
        public virtual void Remove(VRetractGroupBouton value)
        {
            List.Remove(value);

            // CollectionBase throws ArgumentException when the button is not present, so the event
            // is raised only after a real removal.
            if (CollectionChanged != null) CollectionChanged.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            List.RemoveAt(index);

            if (CollectionChanged != null) CollectionChanged.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Copies the elements of a designated array over a specified range of destination ArrayList elements.
        /// </summary>
        public virtual void SetRange(int index, VRetractGroupBouton[] value)
        {
            // Writes through InnerList, so CollectionBase's set and validate hooks are skipped and
            // no event is raised. index + value.Length must not exceed Count.
            InnerList.SetRange(index, value);
        }

        /// <summary>
        /// Sorts the elements of the Collection.
        /// </summary>
        public virtual void Sort()
        {
            // Without a comparer every element must implement IComparable, or ArrayList.Sort
            // throws InvalidOperationException.
            InnerList.Sort();
        }

        /// <summary>
        /// Sorts the elements of the entire collection using the specified IComparer.
        /// </summary>
        public virtual void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
        }

        /// <summary>
        /// Sorts the elements in the specified range using the specified IComparer.
        /// </summary>
        public virtual void Sort(int index, int count, IComparer comparer)
        {
            InnerList.Sort(index, count, comparer);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public new void Clear()
        {
            // Declared new, not override, so a call through a CollectionBase reference runs the
            // base Clear. Either way the list empties without raising CollectionChanged.
            List.Clear();
        }
    }
}
