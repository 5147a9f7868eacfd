using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion dont des champs sont des numéros magiques : a pending magic field gets a new
    /// number (the row's own number when it is the number column).
    /// </summary>
    [Serializable]
    public class InsInsertMagic : InstructionInsert
    {
        public InsInsertMagic()
        {
        }

        public InsInsertMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InsInsertMagic(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }
    }
}
