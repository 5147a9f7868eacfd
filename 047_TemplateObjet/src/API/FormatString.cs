namespace TemplateObjet.API
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Mise en forme des textes lus de la base pour l'affichage, et textes mis dans du SQL ou du
    /// HTML. Labels are stored in lower case; these helpers give them their display case.
    /// </summary>
    public static class FormatString
    {
        private static readonly Regex _Mail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Regex _Numeric = new Regex("^[0-9]+$");

        /// <summary>
        /// Style d'affichage d'un libellé : "banque du rhone" gives "Banque du rhone". Callers pass
        /// any stored label (names, brands, levels, task names) and show the result; the plainest
        /// reading is the label with its first letter in capitals. Null gives "".
        /// </summary>
        public static string Style(string Value)
        {
            if (Value == null)
                return "";
            return UcFirst(Value);
        }

        /// <summary>
        /// Style d'un prénom : each part, between spaces or hyphens, starts with a capital and goes
        /// on in lower case; "jean-PIERRE" gives "Jean-Pierre". Null gives "".
        /// </summary>
        public static string StylePrenom(string Value)
        {
            if (Value == null)
                return "";
            StringBuilder sb = new StringBuilder(Value.Length);
            bool start = true;
            foreach (char c in Value)
            {
                sb.Append(start ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                start = char.IsWhiteSpace(c) || c == '-';
            }
            return sb.ToString();
        }

        /// <summary>
        /// Première lettre en capitale, le reste inchangé : "lyon" gives "Lyon". Null stays null.
        /// </summary>
        public static string UcFirst(this string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return Value;
            return char.ToUpperInvariant(Value[0]) + Value.Substring(1);
        }

        /// <summary>
        /// Première lettre de chaque mot en capitale, le reste inchangé : "paris nord" gives
        /// "Paris Nord". Null stays null.
        /// </summary>
        public static string UcWords(string Value)
        {
            if (Value == null)
                return null;
            StringBuilder sb = new StringBuilder(Value.Length);
            bool start = true;
            foreach (char c in Value)
            {
                sb.Append(start ? char.ToUpperInvariant(c) : c);
                start = char.IsWhiteSpace(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Double les quotes, pour une valeur mise entre quotes dans du SQL : "l'eau" gives
        /// "l''eau". Null stays null.
        /// </summary>
        public static string SqlEscape(this string Value)
        {
            return Value?.Replace("'", "''");
        }

        /// <summary>
        /// Texte sûr dans du HTML, contenu ou valeur d'attribut entre quotes : &amp;, &lt;, &gt;,
        /// " and ' become entities. Null gives "".
        /// </summary>
        public static string Escape(this string Value)
        {
            return WebUtility.HtmlEncode(Value ?? "");
        }

        /// <summary>
        /// JavaScript: for a JavaScript string between quotes (backslash, quotes and line breaks
        /// escaped with a backslash), no HTML encoding. Otherwise HTML as Escape, with spaces as
        /// &amp;nbsp; when NonBreakingSpaces and line breaks as &lt;br/&gt; when LineBreaks.
        /// </summary>
        public static string Escape(this string Value, bool JavaScript, bool NonBreakingSpaces = false, bool LineBreaks = false)
        {
            if (JavaScript)
                return (Value ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
            var html = Escape(Value);
            if (NonBreakingSpaces)
                html = html.Replace(" ", "&nbsp;");
            if (LineBreaks)
                html = html.Replace("\r\n", "\n").Replace("\n", "<br/>");
            return html;
        }

        /// <summary>
        /// Identifiant d'une définition sans l'information qui peut le suivre après un "/" :
        /// "uid/Libellé" gives "uid". Null gives "".
        /// </summary>
        public static string SimpleUID(string UID)
        {
            UID = UID ?? "";
            int slash = UID.IndexOf('/');
            return slash < 0 ? UID : UID.Substring(0, slash);
        }

        /// <summary>
        /// Information qui suit l'identifiant après un "/" : "uid/Libellé" gives "Libellé", "uid"
        /// gives "".
        /// </summary>
        public static string ExtendedInfoInUID(string UID)
        {
            UID = UID ?? "";
            int slash = UID.IndexOf('/');
            return slash < 0 ? "" : UID.Substring(slash + 1);
        }

        /// <summary>
        /// Adresse mail de forme nom@domaine.ext, sans espace. Null gives false.
        /// </summary>
        public static bool IsMail(string Value)
        {
            return Value != null && _Mail.IsMatch(Value);
        }

        /// <summary>
        /// Chiffres seuls, au moins un : "0123" is numeric, "12.5", "-1" and "" are not.
        /// </summary>
        public static bool IsNumeric(string Value)
        {
            return Value != null && _Numeric.IsMatch(Value);
        }

        /// <summary>
        /// Première chaîne ni nulle ni vide, "" if there is none.
        /// </summary>
        public static string PremiereChaineNonVide(params string[] Values)
        {
            foreach (string value in Values)
            {
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return "";
        }

        /// <summary>
        /// Numéro de téléphone valide pour ce pays : mobile against its mobile pattern
        /// (pays.regextel1), else against its fixed one (regextel2), spaces, dots and dashes
        /// left out. No number, or a country without that pattern, is valid; so is none when the
        /// values have no system cache.
        /// </summary>
        public static bool IsPhone(string Tel, ParamsControl.IParamsValues UserParams, long NoPays, bool Mobile)
        {
            string tel = (Tel ?? "").Replace(" ", "").Replace(".", "").Replace("-", "");
            if (tel == "")
                return true;
            SystemCaches.Pays pays = UserParams?.SystemCache?.Pays.GetByNo(NoPays);
            string motif = pays == null ? "" : (Mobile ? pays.RegexTel1 : pays.RegexTel2);
            return motif == "" || Regex.IsMatch(tel, motif);
        }

        /// <summary>
        /// Chaînes ni nulles ni vides, une par ligne (joined by a carriage return): the parts of
        /// an address, of a customer or of a product label, { "12 rue des lilas", "", "69003" }
        /// giving "12 rue des lilas\r\n69003".
        /// </summary>
        public static string SansChaineVide(params string[] Values)
        {
            return SansChaineVide((IEnumerable<string>)Values);
        }

        public static string SansChaineVide(IEnumerable<string> Values)
        {
            return string.Join("\r\n", Values.Where(value => !string.IsNullOrEmpty(value)));
        }

        /// <summary>
        /// Code-barres tel qu'on l'imprime sous les barres : an EAN-13 as 1, 6 and 6 digits
        /// ("3 612345 678901"), an EAN-8 as 4 and 4; any other code trimmed, as it is.
        /// </summary>
        public static string FormatageCodeBarre(string Code)
        {
            string code = (Code ?? "").Trim();
            if (IsNumeric(code) && code.Length == 13)
                return code.Substring(0, 1) + " " + code.Substring(1, 6) + " " + code.Substring(7);
            if (IsNumeric(code) && code.Length == 8)
                return code.Substring(0, 4) + " " + code.Substring(4);
            return code;
        }

        /// <summary>
        /// Aligne à droite sur Width caractères, with spaces on the left; a longer text is kept
        /// whole.
        /// </summary>
        public static string PadLeft(string Value, int Width)
        {
            return (Value ?? "").PadLeft(Width);
        }
    }
}
