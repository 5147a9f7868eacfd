namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// The user profiles of the base.
    /// </summary>
    public class Profils : CacheList<Profil>
    {
        /// <summary>
        /// The profile of this number, or null.
        /// </summary>
        public Profil GetByNo(string NoProfil)
        {
            long no;
            if (!long.TryParse(NoProfil, out no))
                return null;
            return Find(p => p.NoProfil == no, false);
        }
    }
}
