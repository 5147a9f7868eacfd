namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// A country (table pays), with its ISO 3166 codes.
    /// </summary>
    public class Pays
    {
        public long No { get; set; }

        public string Nom { get; set; } = "";

        /// <summary>
        /// Two-letter code, as "fr"
        /// </summary>
        public string ISO3166a2 { get; set; } = "";

        /// <summary>
        /// Three-letter code, as "fra"
        /// </summary>
        public string ISO3166a3 { get; set; } = "";

        /// <summary>
        /// Numeric code, as 250
        /// </summary>
        public short ISO3166n1 { get; set; }

        /// <summary>
        /// Motifs des numéros de téléphone mobiles (regextel1) and fixed (regextel2); "" for
        /// none.
        /// </summary>
        public string RegexTel1 { get; set; } = "";

        public string RegexTel2 { get; set; } = "";

        public override string ToString()
        {
            return Nom;
        }
    }
}
