using System.Collections.Generic;
using System.Collections.Specialized;

namespace RepGestionBase
{
    /// <summary>
    /// Tables modifiées dans un lot de déclencheurs, chacune une fois, dans l'ordre où leurs
    /// modifications sont arrivées. Se lit comme une StringCollection ou une suite de chaînes
    /// (string.Join, Linq).
    /// </summary>
    public class TriggerTables : StringCollection, IEnumerable<string>
    {
        internal TriggerTables(IEnumerable<string> tables)
        {
            foreach (var table in tables)
                if (!Contains(table))
                    Add(table);
        }

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            foreach (string table in this)
                yield return table;
        }
    }
}
