namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// Holder of the reference data that a session keeps in memory (stores, profiles,
    /// countries...). The base holds none; the parts that load such data derive from it.
    /// </summary>
    public class CacheBase
    {
    }
}
