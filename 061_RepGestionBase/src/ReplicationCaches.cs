using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;

namespace RepGestionBase
{
    /// <summary>
    /// Caches d'un service de réplication : chacun, enregistré sous son nom avec les tables dont il
    /// dépend, est invalidé quand l'une d'elles change, ou avec tous les autres.
    /// </summary>
    public class ReplicationCaches
    {
        class Entry
        {
            public string Name;
            public HashSet<string> Tables;
            public Action<ContexteMetier> Invalidate;
        }

        readonly List<Entry> _Entries = new List<Entry>();

        /// <summary>
        /// Une invalidation a échoué : des caches peuvent ne plus correspondre à la base, jusqu'à
        /// une invalidation complète réussie.
        /// </summary>
        public bool Inconsistent { get; private set; }

        /// <summary>
        /// Enregistre un cache (un nom déjà enregistré est remplacé) : invalidate l'oublie ou le
        /// recharge ; il dépend des tables données.
        /// </summary>
        public void Register(string name, Action<ContexteMetier> invalidate, params string[] tables)
        {
            var entry = new Entry
            {
                Name = name,
                Tables = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase),
                Invalidate = invalidate,
            };
            lock (_Entries)
            {
                _Entries.RemoveAll(e => e.Name == name);
                _Entries.Add(entry);
            }
        }

        /// <summary>
        /// Invalide tous les caches. Une erreur est levée après que tous ont été essayés.
        /// </summary>
        public void InvalidateAll(ContexteMetier ctx)
        {
            Entry[] entries;
            lock (_Entries)
                entries = _Entries.ToArray();
            var errors = InvalidateEach(ctx, entries);
            Inconsistent = errors.Count > 0;
            if (errors.Count > 0)
                throw new LException(new AggregateException(errors), "Erreur à l'invalidation des caches");
        }

        /// <summary>
        /// Invalide les caches qui dépendent de l'une de ces tables. Avec onlyLog, une erreur est
        /// seulement journalisée ; sinon elle est levée après que tous ont été essayés.
        /// </summary>
        public void Invalidate(ContexteMetier ctx, IEnumerable<string> tables, bool onlyLog)
        {
            var changed = tables.ToList();
            Entry[] entries;
            lock (_Entries)
                entries = _Entries.Where(e => changed.Any(e.Tables.Contains)).ToArray();
            var errors = InvalidateEach(ctx, entries);
            if (errors.Count == 0)
                return;
            Inconsistent = true;
            if (!onlyLog)
                throw new LException(new AggregateException(errors), "Erreur à l'invalidation des caches ({0})", string.Join(", ", changed));
        }

        static List<Exception> InvalidateEach(ContexteMetier ctx, IEnumerable<Entry> entries)
        {
            var errors = new List<Exception>();
            foreach (var entry in entries)
            {
                try
                {
                    entry.Invalidate(ctx);
                }
                catch (Exception ex)
                {
                    ctx.Logs.Warning(ex, "Erreur à l'invalidation du cache «{0}»", entry.Name);
                    errors.Add(ex);
                }
            }
            return errors;
        }
    }
}
