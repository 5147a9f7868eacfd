using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion ou mise à jour dont des champs sont des numéros magiques.
    /// </summary>
    [Serializable]
    public class InstInsertToUpdateMagic : InstInsToUpdate
    {
        public InstInsertToUpdateMagic()
        {
        }

        public InstInsertToUpdateMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, string[] Cles, params Field[] Fields)
            : base(Table, Cles, Fields)
        {
        }

        public InstInsertToUpdateMagic(string Table, string[] Cles, IEnumerable<Field> Fields)
            : base(Table, Cles, Fields)
        {
        }
    }
}
