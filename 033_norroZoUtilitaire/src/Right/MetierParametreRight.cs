using IOLicence;
using norroZo.Core;
using RepGestionBase;

namespace norroZo.Right
{
    /// <summary>
    /// Droits des profils utilisateurs : le masque profil.rights porte 'Y' à la position de chaque
    /// droit accordé (<see cref="CSTRights"/>).
    /// </summary>
    public class MetierParametreRight
    {
        /// <summary>
        /// Le cache des droits par numéro de profil, vidé quand la table profil change
        /// </summary>
        public static MetierCache<string, Rights> GetCacheRights(ReplicationCaches store)
        {
            return MetierCache<string, Rights>.Get(store, "rights", LoadRights, "profil");
        }

        /// <summary>
        /// Les droits du profil (en cache) ; aucun droit pour un profil inconnu
        /// </summary>
        public static Rights GetCacheRights(ContexteMetier ctx, string noProfil)
        {
            return GetCacheRights(ctx.Daemon.Caches).Fetch(ctx, noProfil);
        }

        private static Rights LoadRights(ContexteMetier ctx, string noProfil)
        {
            var rights = new Rights(false);
            if (!long.TryParse(noProfil, out long no))
            {
                return rights;
            }
            ctx.SqlForEach("SELECT rights FROM profil WHERE no_profil = {0}", r =>
            {
                string mask = r.IsDBNull(0) ? "" : r.GetString(0);
                for (int i = 0; i < mask.Length && i < Rights.MaskLength; i++)
                {
                    if (mask[i] == 'Y')
                    {
                        rights.Add((CSTRights)i);
                    }
                }
            }, no);
            return rights;
        }
    }
}
