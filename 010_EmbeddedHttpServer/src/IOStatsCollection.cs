namespace EmbeddedHttpServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Copie figée des statistiques d'entrées/sorties du serveur, par type de lien et par adresse d'écoute
    /// </summary>
    public class IOStatsCollection
    {
        private readonly Dictionary<LinkType, IOStats> _PerLinkType = new Dictionary<LinkType, IOStats>();
        private readonly Dictionary<ListenAddressDirective, IOStats> _PerListenAddress = new Dictionary<ListenAddressDirective, IOStats>();

        /// <summary>
        /// Date de la copie
        /// </summary>
        public DateTime CopiedSince { get; private set; }

        internal IOStatsCollection(DateTime copiedSince)
        {
            CopiedSince = copiedSince;
        }

        internal void Set(LinkType linkType, IOStats stats)
        {
            _PerLinkType[linkType] = stats;
        }

        internal void Set(ListenAddressDirective address, IOStats stats)
        {
            _PerListenAddress[address] = stats;
        }

        /// <summary>
        /// Les adresses d'écoute comptées
        /// </summary>
        public ListenAddressDirective[] ListenAddresses => _PerListenAddress.Keys.ToArray();

        /// <summary>
        /// Statistiques d'un type de lien (vides s'il n'y en a pas)
        /// </summary>
        public IOStats this[LinkType linkType] => _PerLinkType.TryGetValue(linkType, out IOStats s) ? s : new IOStats();

        /// <summary>
        /// Statistiques d'une adresse d'écoute (vides s'il n'y en a pas)
        /// </summary>
        public IOStats this[ListenAddressDirective address] => _PerListenAddress.TryGetValue(address, out IOStats s) ? s : new IOStats();

        /// <summary>
        /// Différence entre deux copies : les octets échangés entre les deux dates. La date retenue est celle de la
        /// copie la plus récente.
        /// </summary>
        public static IOStatsCollection operator -(IOStatsCollection a, IOStatsCollection b)
        {
            var result = new IOStatsCollection(a.CopiedSince);
            foreach (var kv in a._PerLinkType)
            {
                result.Set(kv.Key, kv.Value - b[kv.Key]);
            }
            foreach (var kv in a._PerListenAddress)
            {
                result.Set(kv.Key, kv.Value - b[kv.Key]);
            }
            return result;
        }
    }
}
