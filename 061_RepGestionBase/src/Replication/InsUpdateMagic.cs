using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour dont des champs, ou le numéro de la ligne, sont des numéros magiques.
    /// </summary>
    [Serializable]
    public class InsUpdateMagic : InstructionUpdate
    {
        public InsUpdateMagic()
        {
        }

        /// <summary>
        /// Mise à jour de la ligne dont le numéro est parmi les champs
        /// </summary>
        public InsUpdateMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InsUpdateMagic(string Table, Field Field, object Numero)
            : base(Table, Field, Numero)
        {
        }

        public InsUpdateMagic(string Table, IEnumerable<Field> Fields, object Numero)
            : base(Table, Fields, Numero)
        {
        }
    }
}
