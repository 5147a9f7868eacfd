namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// The stores of the base.
    /// </summary>
    public class Magasins : CacheList<Magasin>
    {
        /// <summary>
        /// The store of this number, or null.
        /// </summary>
        public Magasin GetByNo(string NoMagasin)
        {
            long no;
            if (!long.TryParse(NoMagasin, out no))
                return null;
            return Find(m => m.NoMagasin == no, false);
        }
    }
}
