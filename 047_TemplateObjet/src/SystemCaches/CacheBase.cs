namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// Holder of the reference data that a session keeps in memory: stores, profiles and
    /// countries. Each list is empty until the business layer gives it its loader
    /// (norroZo.Parametre.SystemCaches.InitSystemCache); it is read at first use and again after
    /// a change of its table.
    /// </summary>
    public class CacheBase
    {
        public Magasins Magasins { get; } = new Magasins();

        public Profils Profils { get; } = new Profils();

        public ListePays Pays { get; } = new ListePays();

        /// <summary>
        /// Forgets every list; each is read again at its next use.
        /// </summary>
        public void Clear()
        {
            Magasins.Clear();
            Profils.Clear();
            Pays.Clear();
        }
    }
}
