using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Ligne de la table mappage : a record's number retired by a merge (vno_interne) and the
    /// number it was merged into (rno_interne), for its table (nomtable). It has no number of its
    /// own.
    /// </summary>
    [Serializable]
    public class InstMappage : InstructionInsert
    {
        public InstMappage()
        {
            NumeroAuto = false;
        }

        public InstMappage(params Field[] Fields)
            : base("mappage", Fields)
        {
            NumeroAuto = false;
        }
    }
}
