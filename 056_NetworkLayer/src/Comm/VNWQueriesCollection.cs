using System;
using System.Collections.Generic;
using System.Linq;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Les commandes qu'un service accepte, par mot de commande (sans distinction de casse).
    /// </summary>
    public class VNWQueriesCollection
    {
        readonly Dictionary<string, IVNWQuery> _Queries = new Dictionary<string, IVNWQuery>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers commands; a command word registered again replaces the former command when
        /// replace is true and keeps it otherwise.
        /// </summary>
        public void Add(IVNWQuery[] queries, bool replace)
        {
            lock (_Queries)
            {
                foreach (var query in queries)
                {
                    string name = query.GetQueryCmd();
                    if (replace || !_Queries.ContainsKey(name))
                        _Queries[name] = query;
                }
            }
        }

        /// <summary>
        /// Registers a command, replacing one with the same word.
        /// </summary>
        public void Add(IVNWQuery query)
        {
            Add(new[] { query }, true);
        }

        /// <summary>
        /// The command for a word, or null.
        /// </summary>
        public IVNWQuery Find(string command)
        {
            lock (_Queries)
            {
                IVNWQuery query;
                return _Queries.TryGetValue(command ?? "", out query) ? query : null;
            }
        }

        /// <summary>
        /// The command words, in alphabetical order, separated by ", ".
        /// </summary>
        public override string ToString()
        {
            lock (_Queries)
                return string.Join(", ", _Queries.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase));
        }
    }
}
