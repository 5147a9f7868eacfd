using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Extension d'un objet métier sur une de ses tables (by alias): PluginTable builds with
    /// each record of the alias, and the object calls the plugin at each step of its life
    /// (initialisation, load, clone, save). A plugin does nothing at a step it does not override.
    /// </summary>
    public abstract class PluginMetier
    {
        /// <summary>
        /// Alias de la table étendue
        /// </summary>
        protected internal readonly string _Alias;

        /// <summary>
        /// Dernier enregistrement de l'alias construit (the owner of the list for a record of a list)
        /// </summary>
        protected internal TClassTable _Parent;

        /// <summary>
        /// Table du plugin : its EvConstruction runs on each record of the alias.
        /// </summary>
        public readonly TRefTable PluginTable;

        protected PluginMetier(string Alias)
        {
            _Alias = Alias;
            PluginTable = new TRefTable(Alias);
        }

        protected internal virtual void OnInitialisation(CMetier Metier)
        {
        }

        protected internal virtual void OnAvantLoad(ContexteMetier ContexteMetier, CMetier Metier, List<ChampWhere> ChampWheres, ContexteDeLecture ContexteDeLecture)
        {
        }

        protected internal virtual void OnApresLoad(ContexteMetier ContexteMetier, CMetier Metier, List<ChampWhere> ChampWheres, ContexteDeLecture ContexteDeLecture)
        {
        }

        protected internal virtual void OnClone(CMetier Metier)
        {
        }

        protected internal virtual void OnAvantSauvegarde(ContexteMetier ContexteMetier, CMetier Metier)
        {
        }

        protected internal virtual void OnApresSauvegarde(ContexteMetier ContexteMetier, CMetier Metier, NoReturns NoReturns, ContexteDeSauvegarde ContexteDeSauvegarde)
        {
        }
    }
}
