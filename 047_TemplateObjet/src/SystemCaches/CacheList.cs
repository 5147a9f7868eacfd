using System;
using System.Collections;
using System.Collections.Generic;

namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// A list of reference data read by its loader at first use and kept until Clear. A loader
    /// that fails leaves the list unread, so the next use tries again; with no loader the list is
    /// empty.
    /// </summary>
    public class CacheList<T> : IEnumerable<T> where T : class
    {
        readonly object _Sync = new object();
        Func<IEnumerable<T>> _Loader;
        List<T> _Items;

        /// <summary>
        /// Gives the list its loader; what was read before is forgotten.
        /// </summary>
        public void SetLoader(Func<IEnumerable<T>> Loader)
        {
            lock (_Sync)
            {
                _Loader = Loader;
                _Items = null;
            }
        }

        public void Clear()
        {
            lock (_Sync)
                _Items = null;
        }

        /// <summary>
        /// The entries, read now if they are not yet.
        /// </summary>
        protected List<T> Items
        {
            get
            {
                lock (_Sync)
                {
                    if (_Items == null)
                        _Items = _Loader == null ? new List<T>() : new List<T>(_Loader());
                    return _Items;
                }
            }
        }

        /// <summary>
        /// The first entry that matches; with Reload, a list that has none is read again once
        /// (an entry added since the last read is then found).
        /// </summary>
        protected T Find(Predicate<T> Match, bool Reload)
        {
            T found = Items.Find(Match);
            if (found == null && Reload)
            {
                Clear();
                found = Items.Find(Match);
            }
            return found;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
