using System;

namespace RepGestionBase
{
    public partial class ReplicationDaemon
    {
        readonly DbTriggersListener _Triggers;

        /// <summary>
        /// Appelle le gestionnaire à chaque lot de modifications de la base (toutes tables), avec
        /// les tables touchées ; les lignes modifiées des tables rowTables y sont détaillées
        /// (GetModifications).
        /// </summary>
        public void RegisterDbTrigger(Action<DbTriggerEventArgs> handler, params string[] rowTables)
        {
            _Triggers.AddDbHandler(handler, rowTables);
        }

        /// <summary>
        /// Appelle le gestionnaire quand des lignes de la table sont ajoutées, modifiées ou
        /// supprimées, ou quand elle est vidée.
        /// </summary>
        public void RegisterTableTrigger(string table, Action<TableTriggerEventArgs> handler)
        {
            _Triggers.AddTableHandler(table, handler);
        }
    }
}
