using System.Text.RegularExpressions;
using RepGestionBase;

namespace norroZo.MetaCentral
{
    /// <summary>
    /// Etiquettes (tags) qui désignent un enregistrement d'une base entre les bases d'un
    /// réseau de licences : "licence:number", the licence of the base that made it and its number
    /// there.
    /// </summary>
    public class MetaCentral
    {
        private static readonly Regex _Tag = new Regex(@"^(?<licence>[^:\s]+):(?<no>[0-9]+)$");

        /// <summary>
        /// Licence de la base du contexte
        /// </summary>
        public static string GetLicenceID(ContexteMetier Contexte)
        {
            return Contexte.IOLicence?.LicenceID ?? "";
        }

        public static string GetTag(long No, string LicenceID)
        {
            return LicenceID + ":" + No;
        }

        public static string GetTag(long? No, string LicenceID)
        {
            return GetTag(No ?? 0, LicenceID);
        }

        /// <summary>
        /// Vrai si le texte est une étiquette
        /// </summary>
        public static bool TagExiste(string Tag)
        {
            return Tag != null && _Tag.IsMatch(Tag.Trim());
        }

        /// <summary>
        /// Numéro dans cette base de l'enregistrement de Table que l'étiquette désigne : its own
        /// number when the base made it, else the one whose tagmeta is the tag (and Condition, a
        /// SQL condition on the table, when given); null when none.
        /// </summary>
        public static long? GetNoInterne(ContexteMetier Contexte, string Tag, string Table, string Condition)
        {
            Match m = _Tag.Match((Tag ?? "").Trim());
            if (!m.Success)
                return null;
            string where = string.IsNullOrWhiteSpace(Condition) ? "" : " AND (" + Condition + ")";
            if (m.Groups["licence"].Value == GetLicenceID(Contexte))
                return (long?)Contexte.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE no_{0} = {1}{2}", Table, m.Groups["no"].Value, where));
            return (long?)Contexte.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE tagmeta = '{1}'{2} ORDER BY no_{0} LIMIT 1", Table, Tag.Trim().Replace("'", "''"), where));
        }
    }
}
