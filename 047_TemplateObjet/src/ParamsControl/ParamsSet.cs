using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The parameters the program knows, in the order they were added, each plug-in adding its
    /// own. A key is held once: adding a parameter with a known key replaces the first.
    /// </summary>
    public class ParamsSet : IEnumerable<Param>
    {
        readonly object _Sync = new object();
        readonly List<Param> _Params = new List<Param>();

        /// <summary>
        /// Reference data shared by the sessions that use these parameters; null until set.
        /// </summary>
        public SystemCaches.CacheBase SystemCache { get; set; }

        public ParamsSet(SystemCaches.CacheBase systemCache)
        {
            SystemCache = systemCache;
        }

        public int Count
        {
            get { lock (_Sync) return _Params.Count; }
        }

        /// <summary>
        /// The parameter with this key, or null.
        /// </summary>
        public Param this[string name]
        {
            get { lock (_Sync) return _Params.Find(p => p.Name == name); }
        }

        public void AddParam(Param param)
        {
            lock (_Sync)
            {
                int index = _Params.FindIndex(p => p.Name == param.Name);
                if (index >= 0)
                    _Params[index] = param;
                else
                    _Params.Add(param);
            }
        }

        /// <summary>
        /// The parameters sorted by category, then by key.
        /// </summary>
        public IEnumerable<Param> Ordered
        {
            get
            {
                return this.OrderBy(p => p.Category ?? "", StringComparer.CurrentCulture).ThenBy(p => p.Name, StringComparer.Ordinal).ToList();
            }
        }

        /// <summary>
        /// A new set holding only the parameters stored at this location, with the same cache.
        /// </summary>
        public ParamsSet FiltreSet(ParamLocation location)
        {
            var result = new ParamsSet(SystemCache);
            foreach (Param param in this)
                if (param.SaveMethod == location)
                    result.AddParam(param);
            return result;
        }

        /// <summary>
        /// Enumerates a copy, so parameters may be added meanwhile.
        /// </summary>
        public IEnumerator<Param> GetEnumerator()
        {
            lock (_Sync)
                return _Params.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
