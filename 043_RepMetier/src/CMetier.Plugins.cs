using System.Collections.Generic;
using LoadResources;
using logger;
using RepGestionBase;

namespace RepMetier
{
    public abstract partial class CMetier : IMetier
    {
        public void ClearPlugin()
        {
            _ContexteCMetier.PluginMetiers.Clear();
        }

        /// <summary>
        ///     Integre le plugin à la classe metier
        /// </summary>
        /// <param name="PluginMetier"></param>
        public void AddPlugin(PluginMetier PluginMetier)
        {
            // The alias group is created on first use.
            if (!_ContexteCMetier.PluginMetiers.ContainsKey(PluginMetier._Alias))
            {
                _ContexteCMetier.PluginMetiers.Add(PluginMetier._Alias, new Dictionary<string, PluginMetier>());
            }

            // Dictionary.Add throws when a plugin of the same type is already registered for this
            // alias.
            _ContexteCMetier.PluginMetiers[PluginMetier._Alias].Add(PluginMetier.GetType().Name, PluginMetier);
        }


        /// <summary>
        ///     Retire le plugin de la classe metier
        /// </summary>
        /// <param name="PluginMetier"></param>
        public void RemovePlugin(PluginMetier PluginMetier)
        {
            if (_ContexteCMetier.PluginMetiers.ContainsKey(PluginMetier._Alias))
            {
                if (_ContexteCMetier.PluginMetiers[PluginMetier._Alias].ContainsKey(PluginMetier.GetType().Name))
                {
                    _ContexteCMetier.PluginMetiers[PluginMetier._Alias].Remove(PluginMetier.GetType().Name);
                }

                // An alias with no plugins left is removed, so plugin loops never meet empty
                // groups.
                if (_ContexteCMetier.PluginMetiers[PluginMetier._Alias].Count == 0)
                {
                    _ContexteCMetier.PluginMetiers.Remove(PluginMetier._Alias);
                }
            }
        }

        /// <summary>
        ///     Retire le plugin de la classe metier
        /// </summary>
        /// <param name="Alias"></param>
        /// <param name="TypePlugin"></param>
        public void RemovePlugin(string Alias, string TypePlugin)
        {
            if (_ContexteCMetier.PluginMetiers.ContainsKey(Alias))
            {
                if (_ContexteCMetier.PluginMetiers[Alias].ContainsKey(TypePlugin))
                {
                    _ContexteCMetier.PluginMetiers[Alias].Remove(TypePlugin);
                }

                if (_ContexteCMetier.PluginMetiers[Alias].Count == 0)
                {
                    _ContexteCMetier.PluginMetiers.Remove(Alias);
                }
            }
        }

        /// <summary>
        ///     Retire les plugins de l'alias de la classe metier
        /// </summary>
        /// <param name="Alias"></param>
        public void RemovePlugin(string Alias)
        {
            if (_ContexteCMetier.PluginMetiers.ContainsKey(Alias))
            {
                _ContexteCMetier.PluginMetiers.Remove(Alias);
            }
        }

        /// <summary>
        ///     Retourne le dictionnaire de PluginMetier
        /// </summary>
        /// <param name="Alias"></param>
        /// <returns></returns>
        public Dictionary<string, PluginMetier> GetPluginMetier(string Alias)
        {
            // Throws KeyNotFoundException when no plugin is registered for the alias.
            return _ContexteCMetier.PluginMetiers[Alias];
        }

        /// <summary>
        ///     Retourne le pluginmetier
        /// </summary>
        /// <param name="Alias"></param>
        /// <param name="TypePlugin"></param>
        /// <returns></returns>
        public PluginMetier GetPluginMetier(string Alias, string TypePlugin)
        {
            // Throws KeyNotFoundException when either the alias or the type name is unknown.
            return _ContexteCMetier.PluginMetiers[Alias][TypePlugin];
        }

        /// <summary>
        ///     Permet de créer un PluginMetier
        /// </summary>
        /// <param name="Alias"></param>
        /// <returns></returns>
        public virtual GenericPluginMetier CreatePluginMetier(string Alias)
        {
            return new GenericPluginMetier(this, Alias);
        }
    }
}
