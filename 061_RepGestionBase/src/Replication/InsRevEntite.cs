using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Révision d'un magasin (no_magasin) ou d'une société (no_societe), dans rev_entite (see InstRevision).
    /// </summary>
    [Serializable]
    public class InsRevEntite : InstRevision
    {
        public InsRevEntite()
        {
        }

        public InsRevEntite(Field Cle)
            : base("rev_entite", Cle)
        {
        }
    }
}
