using System;
using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase
{
    /// <summary>
    /// Un lot de modifications de la base, tel que les déclencheurs l'ont notifié : les tables
    /// touchées et, pour les tables dont les lignes sont suivies, les lignes modifiées.
    /// </summary>
    public class DbTriggerEventArgs : EventArgs
    {
        readonly List<TriggerModification> _Modifications;

        /// <summary>
        /// Contexte de réplication du service pour traiter le lot.
        /// </summary>
        public ContexteReplicateur Context { get; private set; }

        /// <summary>
        /// Les tables touchées.
        /// </summary>
        public TriggerTables Tables { get; private set; }

        internal DbTriggerEventArgs(ContexteReplicateur context, TriggerTables tables, List<TriggerModification> modifications)
        {
            Context = context;
            Tables = tables;
            _Modifications = modifications;
        }

        /// <summary>
        /// Les lignes modifiées du lot, dans l'ordre.
        /// </summary>
        public IList<TriggerModification> GetModifications()
        {
            return _Modifications.AsReadOnly();
        }

        /// <summary>
        /// Les lignes modifiées d'une table, dans l'ordre.
        /// </summary>
        public IList<TriggerModification> GetModifications(string table)
        {
            return _Modifications.Where(m => string.Equals(m.Table, table, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
