using System;
using System.Collections.Generic;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using TemplateObjet.SystemCaches;

namespace norroZo.Parametre
{
    /// <summary>
    /// Caches systèmes des sessions (stores, profiles, countries: ParamsSet.SystemCache), read
    /// from the base of the service.
    /// </summary>
    public static class SystemCaches
    {
        /// <summary>
        /// Donne au jeu de paramètres son cache système (a new one if it has none) and registers
        /// its lists in the service's caches: each is read from the service's base at its first
        /// use after the caches are loaded, and again after a change of its tables.
        /// </summary>
        public static void InitSystemCache(ReplicationCaches Caches, ParamsSet Set)
        {
            if (Set.SystemCache == null)
            {
                Set.SystemCache = new CacheBase();
            }
            CacheBase cache = Set.SystemCache;
            Caches.Register("systemcache.magasins", ctx => cache.Magasins.SetLoader(Loader(ctx.Daemon, LoadMagasins)), "magasin", "societe");
            Caches.Register("systemcache.profils", ctx => cache.Profils.SetLoader(Loader(ctx.Daemon, LoadProfils)), "profil");
            Caches.Register("systemcache.pays", ctx => cache.Pays.SetLoader(Loader(ctx.Daemon, LoadPays)), "pays");
        }

        /// <summary>
        /// Lecture par une connexion du service, made when the list is read.
        /// </summary>
        private static Func<IEnumerable<T>> Loader<T>(ReplicationDaemon Daemon, Func<ContexteMetier, List<T>> Load)
        {
            return () =>
            {
                using (var ctx = new ContexteMetier(null, new RepEnvironment(Daemon)))
                {
                    return Load(ctx);
                }
            };
        }

        private static List<Magasin> LoadMagasins(ContexteMetier ctx)
        {
            var magasins = new List<Magasin>();
            ctx.SqlForEach("SELECT m.no_magasin, m.code_magasin, m.nom, m.ville, COALESCE(s.nom, ''), m.mail1, COALESCE(m.no_pays, 0) FROM magasin AS m LEFT JOIN societe AS s ON (s.no_societe = m.no_societe) WHERE m.quarantaine = 0 ORDER BY m.code_magasin", r =>
            {
                magasins.Add(new Magasin
                {
                    NoMagasin = Convert.ToInt64(r.GetValue(0)),
                    Code = Convert.ToInt32(r.GetValue(1)),
                    Nom = r.GetString(2),
                    Ville = r.GetString(3),
                    NomSociete = r.GetString(4),
                    EMail = r.GetString(5),
                    NoPays = Convert.ToInt64(r.GetValue(6)),
                });
            });
            return magasins;
        }

        private static List<Profil> LoadProfils(ContexteMetier ctx)
        {
            var profils = new List<Profil>();
            ctx.SqlForEach("SELECT no_profil, utilisateur, email, COALESCE(no_magasin, 0) FROM profil WHERE quarantaine = 0", r =>
            {
                profils.Add(new Profil
                {
                    NoProfil = Convert.ToInt64(r.GetValue(0)),
                    Nom = r.GetString(1),
                    EMail = r.GetString(2),
                    NoMagasin = Convert.ToInt64(r.GetValue(3)),
                });
            });
            return profils;
        }

        private static List<Pays> LoadPays(ContexteMetier ctx)
        {
            var pays = new List<Pays>();
            // The phone patterns are read through to_jsonb, which gives NULL on a base that has
            // not got them yet (pays_6_07 adds them).
            ctx.SqlForEach("SELECT no_pays, pays, iso_3166a2, iso_3166a3, iso_3166n1, to_jsonb(p) ->> 'regextel1', to_jsonb(p) ->> 'regextel2' FROM pays AS p WHERE quarantaine = 0", r =>
            {
                pays.Add(new Pays
                {
                    No = Convert.ToInt64(r.GetValue(0)),
                    Nom = r.GetString(1),
                    ISO3166a2 = r.GetString(2),
                    ISO3166a3 = r.GetString(3),
                    ISO3166n1 = Convert.ToInt16(r.GetValue(4)),
                    RegexTel1 = r.IsDBNull(5) ? "" : r.GetString(5),
                    RegexTel2 = r.IsDBNull(6) ? "" : r.GetString(6),
                });
            });
            return pays;
        }
    }
}
