using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RepGestionBase;

namespace norroZo.Core
{
    /// <summary>
    /// Cache d'objets métier chargés à la demande par clé, enregistré dans les caches du service
    /// (<see cref="ReplicationCaches"/>) : il est vidé quand l'une des tables dont il dépend change.
    /// Un objet rechargé est un nouvel objet ; tant qu'il reste en cache, le même objet est rendu.
    /// </summary>
    public class MetierCache<TKey, TValue> where TValue : class
    {
        private readonly ConcurrentDictionary<TKey, TValue> _Values = new ConcurrentDictionary<TKey, TValue>();
        private readonly Func<ContexteMetier, TKey, TValue> _Loader;

        private static readonly ConditionalWeakTable<ReplicationCaches, ConcurrentDictionary<string, object>> _Stores = new ConditionalWeakTable<ReplicationCaches, ConcurrentDictionary<string, object>>();

        private MetierCache(Func<ContexteMetier, TKey, TValue> loader)
        {
            _Loader = loader;
        }

        /// <summary>
        /// Le cache de ce nom dans les caches du service, créé et enregistré au premier appel
        /// </summary>
        /// <param name="store">caches du service</param>
        /// <param name="name">nom du cache</param>
        /// <param name="loader">charge l'objet d'une clé (null s'il n'existe pas : rien n'est gardé)</param>
        /// <param name="tables">tables dont dépendent les objets</param>
        public static MetierCache<TKey, TValue> Get(ReplicationCaches store, string name, Func<ContexteMetier, TKey, TValue> loader, params string[] tables)
        {
            var caches = _Stores.GetValue(store, s => new ConcurrentDictionary<string, object>());
            return (MetierCache<TKey, TValue>)caches.GetOrAdd(name, n =>
            {
                var cache = new MetierCache<TKey, TValue>(loader);
                store.Register(n, ctx => cache.Clear(), tables);
                return cache;
            });
        }

        /// <summary>
        /// L'objet de la clé, chargé s'il n'est pas en cache ; null s'il n'existe pas
        /// </summary>
        public TValue Fetch(ContexteMetier ctx, TKey key)
        {
            if (_Values.TryGetValue(key, out TValue value))
            {
                return value;
            }
            value = _Loader(ctx, key);
            return value == null ? null : _Values.GetOrAdd(key, value);
        }

        /// <summary>
        /// <see cref="Fetch"/> hors du fil de l'appelant
        /// </summary>
        public Task<TValue> FetchAsync(ContexteMetier ctx, TKey key)
        {
            if (_Values.TryGetValue(key, out TValue value))
            {
                return Task.FromResult(value);
            }
            return Task.Run(() => Fetch(ctx, key));
        }

        /// <summary>
        /// Vide le cache
        /// </summary>
        public void Clear()
        {
            _Values.Clear();
        }
    }
}
