using System;

namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// The countries of the base, found by their ISO 3166 codes (letters in either case).
    /// </summary>
    public class ListePays : CacheList<Pays>
    {
        /// <summary>
        /// The country of this two-letter code, or null; with Reload, an unknown code reads the
        /// list again once.
        /// </summary>
        public Pays GetByISO3166a2(string Code, bool Reload = true)
        {
            return Find(p => string.Equals(p.ISO3166a2, Code, StringComparison.OrdinalIgnoreCase), Reload && !string.IsNullOrEmpty(Code));
        }

        public Pays GetByISO3166a3(string Code, bool Reload = true)
        {
            return Find(p => string.Equals(p.ISO3166a3, Code, StringComparison.OrdinalIgnoreCase), Reload && !string.IsNullOrEmpty(Code));
        }

        /// <summary>
        /// The country of this number, or null; with Reload, an unknown number reads the list
        /// again once.
        /// </summary>
        public Pays GetByNo(long No, bool Reload = true)
        {
            return Find(p => p.No == No, Reload && No != 0);
        }

        public Pays GetByISO3166n1(short Code, bool Reload = true)
        {
            return Find(p => p.ISO3166n1 == Code, Reload);
        }
    }
}
