// Stand-in for the translatable texts of the ManagedReports report engine
// (ManagedReports.Elements.LocalizableString), whose engine is not part of the shipped source.
using System.Collections.Generic;
using System.Linq;
using LoadResources;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Texte traduit : one text per language.
    /// </summary>
    public class LocalizableString
    {
        public List<LocalizableStringElement> Locales = new List<LocalizableStringElement>();

        /// <summary>
        /// The text in the service's language (LoadPack.CurrentCulture), else the first one; ""
        /// without any.
        /// </summary>
        public override string ToString()
        {
            return Local()?.T ?? "";
        }

        public string Translate()
        {
            return ToString();
        }

        internal LocalizableStringElement Local()
        {
            string language = LoadPack.CurrentCulture.TwoLetterISOLanguageName;
            return Locales.FirstOrDefault(l => l.C == language) ?? Locales.FirstOrDefault();
        }

        /// <summary>
        /// Keeps only the text of the service's language.
        /// </summary>
        internal void TransformToLocal()
        {
            var local = Local();
            Locales = local == null ? new List<LocalizableStringElement>() : new List<LocalizableStringElement> { local };
        }
    }
}
