/*
 * Filters a TClassTable's enumeration lazily, yielding only the records whose A_Supprimer flag is
 * false.
 */
using System.Collections;
using System.Collections.Generic;

namespace RepMetier
{
    /// <summary>
    /// Enregistrements d'une table ou d'une liste qui ne sont pas à supprimer
    /// </summary>
    public class EnumerableNonQuarantaine : IEnumerable<TClassTable>
    {
        private readonly TClassTable _ClassTable;

        public EnumerableNonQuarantaine(TClassTable ClassTable)
        {
            _ClassTable = ClassTable;
        }

        public IEnumerator<TClassTable> GetEnumerator()
        {
            // The flag is read during enumeration, so each new pass reflects the current marks;
            // the cast throws if the object does not enumerate TClassTable.
            foreach (TClassTable classTable in (IEnumerable<TClassTable>)_ClassTable)
            {
                if (!classTable.A_Supprimer)
                    yield return classTable;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
