using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Révision d'un mode de règlement (no_reglement), dans rev_reglement (see InstRevision).
    /// </summary>
    [Serializable]
    public class InsRevReglement : InstRevision
    {
        public InsRevReglement()
        {
        }

        public InsRevReglement(Field Cle)
            : base("rev_reglement", Cle)
        {
        }
    }
}
