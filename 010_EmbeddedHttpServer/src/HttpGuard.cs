namespace EmbeddedHttpServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;

    /// <summary>
    /// Garde contre les attaques par force brute : compte les échecs d'identification par adresse IP et bannit une
    /// adresse qui en accumule trop.
    /// </summary>
    public class HttpGuard
    {
        /// <summary>
        /// Nombre d'échecs consécutifs qui provoquent le bannissement
        /// </summary>
        public const int MAX_FAILS = 10;

        /// <summary>
        /// Durée du bannissement
        /// </summary>
        public static readonly TimeSpan BAN_DURATION = TimeSpan.FromMinutes(15);

        private class Entry
        {
            public int Fails;
            public DateTime? BannedUntil;
        }

        private readonly ConcurrentDictionary<IPAddress, Entry> _Entries = new ConcurrentDictionary<IPAddress, Entry>();

        /// <summary>
        /// Compte un échec d'identification pour l'adresse ; au <see cref="MAX_FAILS"/>-ième échec consécutif
        /// l'adresse est bannie pour <see cref="BAN_DURATION"/>.
        /// </summary>
        public void AddFail(IPAddress address)
        {
            if (address == null)
            {
                return;
            }

            Entry entry = _Entries.GetOrAdd(address, a => new Entry());
            lock (entry)
            {
                entry.Fails++;
                if (entry.Fails >= MAX_FAILS)
                {
                    entry.BannedUntil = DateTime.UtcNow + BAN_DURATION;
                    entry.Fails = 0;
                }
            }
        }

        /// <summary>
        /// Une identification réussie remet à zéro le compte des échecs de l'adresse
        /// </summary>
        public void AddSuccess(IPAddress address)
        {
            if (address != null && _Entries.TryGetValue(address, out Entry entry))
            {
                lock (entry)
                {
                    entry.Fails = 0;
                }
            }
        }

        /// <summary>
        /// Date de fin du bannissement de l'adresse (UTC), ou null si elle n'est pas bannie
        /// </summary>
        public DateTime? GetBannedUntil(IPAddress address)
        {
            if (address != null && _Entries.TryGetValue(address, out Entry entry))
            {
                lock (entry)
                {
                    if (entry.BannedUntil.HasValue && entry.BannedUntil.Value > DateTime.UtcNow)
                    {
                        return entry.BannedUntil;
                    }
                    entry.BannedUntil = null;
                }
            }
            return null;
        }
    }
}
