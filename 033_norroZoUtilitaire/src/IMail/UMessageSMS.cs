using System.Globalization;
using PhoneNumbers;

namespace norroZo.IMail
{
    /// <summary>
    /// Numéros des SMS : whether a phone number, read as written in a country (its locale, the
    /// codeiso of the table pays), can take one, and its international form, by the numbering
    /// plans of libphonenumber.
    /// </summary>
    public static class UMessageSMS
    {
        /// <summary>
        /// Le numéro est un mobile valide du pays de la locale ("fr-FR"), or of the country its
        /// + prefix gives.
        /// </summary>
        public static bool IsCompatible(string Tel, string CodeIso)
        {
            PhoneNumber numero = Lire(Tel, CodeIso);
            if (numero == null || !PhoneNumberUtil.GetInstance().IsValidNumber(numero))
                return false;
            PhoneNumberType type = PhoneNumberUtil.GetInstance().GetNumberType(numero);
            return type == PhoneNumberType.MOBILE || type == PhoneNumberType.FIXED_LINE_OR_MOBILE;
        }

        /// <summary>
        /// Forme internationale du numéro ("+33612345678" for "06 12 34 56 78" in fr-FR); the
        /// number as it is when it cannot be read.
        /// </summary>
        public static string IntPhoneNumber(string Tel, string CodeIso)
        {
            PhoneNumber numero = Lire(Tel, CodeIso);
            return numero == null ? Tel : PhoneNumberUtil.GetInstance().Format(numero, PhoneNumberFormat.E164);
        }

        private static PhoneNumber Lire(string Tel, string CodeIso)
        {
            if (string.IsNullOrWhiteSpace(Tel))
                return null;
            string region = null;
            try
            {
                region = new RegionInfo(new CultureInfo(CodeIso ?? "").Name).TwoLetterISORegionName;
            }
            catch (System.ArgumentException)
            {
            }
            try
            {
                return PhoneNumberUtil.GetInstance().Parse(Tel, region);
            }
            catch (NumberParseException)
            {
                return null;
            }
        }
    }
}
