namespace RepMetier
{
    /// <summary>
    /// Plugin d'un objet métier sans comportement propre: the object's own CreatePluginMetier,
    /// whose PluginTable.EvConstruction the caller fills.
    /// </summary>
    public class GenericPluginMetier : PluginMetier
    {
        public readonly CMetier Metier;

        public GenericPluginMetier(CMetier Metier, string Alias)
            : base(Alias)
        {
            this.Metier = Metier;
        }
    }
}
