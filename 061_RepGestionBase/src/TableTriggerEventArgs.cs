using System;
using System.Collections.Generic;

namespace RepGestionBase
{
    /// <summary>
    /// Les modifications d'une table dans un lot notifié par les déclencheurs.
    /// </summary>
    public class TableTriggerEventArgs : EventArgs
    {
        readonly List<TriggerModification> _Modifications;

        /// <summary>
        /// Contexte de réplication du service pour traiter les modifications.
        /// </summary>
        public ContexteReplicateur Context { get; private set; }

        public string Table { get; private set; }

        /// <summary>
        /// Les genres de modification du lot sur la table.
        /// </summary>
        public Modification TypeModification { get; private set; }

        internal TableTriggerEventArgs(ContexteReplicateur context, string table, Modification typeModification, List<TriggerModification> modifications)
        {
            Context = context;
            Table = table;
            TypeModification = typeModification;
            _Modifications = modifications;
        }

        /// <summary>
        /// Les lignes modifiées de la table, dans l'ordre.
        /// </summary>
        public IList<TriggerModification> GetModifications()
        {
            return _Modifications.AsReadOnly();
        }
    }
}
