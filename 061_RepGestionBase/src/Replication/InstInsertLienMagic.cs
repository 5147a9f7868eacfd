using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion d'une ligne de lien, qui n'a pas de numéro à elle.
    /// </summary>
    [Serializable]
    public class InstInsertLienMagic : InstructionInsert
    {
        public InstInsertLienMagic()
        {
            NumeroAuto = false;
        }

        public InstInsertLienMagic(string Table, IEnumerable<Field> Fields, bool ErreurStop)
            : base(Table, Fields)
        {
            NumeroAuto = false;
            this.ErreurStop = ErreurStop;
        }
    }
}
