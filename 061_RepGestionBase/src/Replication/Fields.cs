using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Liste de champs d'une instruction.
    /// </summary>
    [Serializable]
    public class Fields : List<Field>
    {
        public Fields()
        {
        }

        public Fields(IEnumerable<Field> Fields)
        {
            if (Fields != null)
                AddRange(Fields);
        }

        /// <summary>
        /// Champ de ce nom (sans tenir compte de la casse), null when there is none.
        /// </summary>
        public Field ReturnObject(string Champ)
        {
            return Find(f => string.Equals(f.Champ, Champ, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Valeur du champ de ce nom, null when there is none.
        /// </summary>
        public string ValeurChamp(string Champ)
        {
            return ReturnObject(Champ)?.Value;
        }
    }
}
