using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Révision d'un vendeur (no_vendeur) ou d'un profil (no_profil), dans rev_user (see InstRevision).
    /// </summary>
    [Serializable]
    public class InsRevUser : InstRevision
    {
        public InsRevUser()
        {
        }

        public InsRevUser(Field Cle)
            : base("rev_user", Cle)
        {
        }
    }
}
