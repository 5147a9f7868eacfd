/*
 * Reads one si_site row, with its store and that store's country, once at construction into
 * read-only fields, and turns an unknown site into an LException. It also parses the site's JSON
 * config into a settings object that is never null. The properties derive values from these fields
 * and settings without querying again, except GetNoReglementFor, which may look a payment up in
 * the reglement table.
 */
using System;
using System.Collections.Generic;
using LoadResources;
using RepGestionBase;
using TemplateObjet;

namespace sydaZo.PrestaShop
{
    /// <summary>
    /// Configuration d'un site PrestaShop (a row of si_site): its reference store, card type and
    /// till for the orders it sends, and its own settings (si_site.config).
    /// </summary>
    public class PrestaShopWebSiteConfiguration
    {
        public readonly long NoSite;
        public readonly long NoMagasinRef;
        public readonly int CodeMagasinRef;
        public readonly long NoPaysMagRef;
        public readonly string PaysMagRefISOCode;
        public readonly long NoTypeCarte;
        public readonly int CodeCaisse;
        /// <summary>
        /// Never null after construction, because the constructor falls back to a default instance.
        /// </summary>
        public readonly PrestaShopSpecificConfig _SpecificConfig;

        public PrestaShopWebSiteConfiguration(ContexteMetier ctx, long noSite)
        {
            bool found = false;
            string config = null;
            long noMagasin = 0, noPays = 0, noTypeCarte = 0;
            int codeMagasin = 0, caisse = 0;
            string iso = "";
            // The LEFT JOINs keep the site row even when its store or country is missing. Those
            // columns then read as 0 instead of failing the query.
            ctx.SqlForEach(@"SELECT s.no_magasin, m.code_magasin, m.no_pays, COALESCE(p.iso_3166a2, ''), s.no_typecarte, s.caisse, s.config
                FROM si_site AS s LEFT JOIN magasin AS m ON (m.no_magasin = s.no_magasin) LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)
                WHERE s.no_si_site = {0}", row =>
            {
                found = true;
                noMagasin = row.IsDBNull(0) ? 0 : row.GetInt64(0);
                codeMagasin = row.IsDBNull(1) ? 0 : row.GetInt32(1);
                noPays = row.IsDBNull(2) ? 0 : row.GetInt64(2);
                // COALESCE makes column 3 never null, so it is read without an IsDBNull check.
                iso = row.GetString(3);
                noTypeCarte = row.IsDBNull(4) ? 0 : row.GetInt64(4);
                // Convert.ToInt32 on the raw value accepts whatever numeric type the caisse column
                // holds.
                caisse = row.IsDBNull(5) ? 0 : Convert.ToInt32(row.GetValue(5));
                config = row.IsDBNull(6) ? null : row.GetString(6);
            }, noSite);
            // found is only set inside the row callback, so no row means an unknown site.
            if (!found)
                throw new LException("Site PrestaShop {0} inconnu", noSite);
            NoSite = noSite;
            NoMagasinRef = noMagasin;
            CodeMagasinRef = codeMagasin;
            NoPaysMagRef = noPays;
            // Stored in upper case, so a country stored as "fr" is exposed as "FR".
            PaysMagRefISOCode = iso.ToUpperInvariant();
            NoTypeCarte = noTypeCarte;
            CodeCaisse = caisse;
            // A blank config, or JSON that deserialises to null, gives a default settings object.
            _SpecificConfig = (string.IsNullOrWhiteSpace(config) ? null : config.LoadFromJSON<PrestaShopSpecificConfig>()) ?? new PrestaShopSpecificConfig();
        }

        public PrestaShopSpecificConfig Config
        {
            get { return _SpecificConfig; }
        }

        /// <summary>
        /// Numéro du site tel qu'il marque les ventes de ses commandes.
        /// </summary>
        public string CodedNoSite
        {
            get { return NoSite.ToString(); }
        }

        public long NoVendeur
        {
            get { return _SpecificConfig.NoVendeur; }
        }

        public IEnumerable<long> NosMagasinStock
        {
            // A null or empty list falls back to the reference store alone; with NoMagasinRef 12
            // the result is { 12 }. A non-empty list is returned as the settings' own list.
            get { return _SpecificConfig.NosMagasinStock != null && _SpecificConfig.NosMagasinStock.Count > 0 ? _SpecificConfig.NosMagasinStock : new List<long> { NoMagasinRef }; }
        }

        public PrestaShopRFS RFS_Divers
        {
            // A new PrestaShopRFS is built on each read, from the classification number in the
            // settings.
            get { return new PrestaShopRFS(_SpecificConfig.NoClassificationDivers); }
        }

        public PrestaShopRFS RFS_FraisDePort
        {
            get { return new PrestaShopRFS(_SpecificConfig.NoClassificationFraisDePort); }
        }

        public PrestaShopRFS RFS_Emballage
        {
            get { return new PrestaShopRFS(_SpecificConfig.NoClassificationEmballage); }
        }

        /// <summary>
        /// Règlement d'un moyen de paiement du site : the one configured for its name, else the
        /// payment whose short label is that name, else the default one.
        /// </summary>
        public long GetNoReglementFor(ContexteMetier ctx, string TypePaiement)
        {
            long no;
            // The null test comes first because Dictionary.TryGetValue throws on a null key. Name
            // matching follows the dictionary's own comparer.
            if (TypePaiement != null && _SpecificConfig.Reglements != null && _SpecificConfig.Reglements.TryGetValue(TypePaiement, out no))
                return no;
            // Compares case-insensitively, skips payments in quarantine and takes the lowest
            // number. For example, "Paypal" missing from Reglements but matching a libellecourt
            // "PAYPAL" with number 7 gives 7.
            no = ctx.SqlGet<long>("SELECT no_reglement FROM reglement WHERE lower(libellecourt) = lower({0}) AND quarantaine = 0 ORDER BY no_reglement LIMIT 1", TypePaiement ?? "");
            // A result of 0 means nothing matched, so the configured default payment is used.
            return no != 0 ? no : _SpecificConfig.NoReglementDefaut;
        }
    }
}
