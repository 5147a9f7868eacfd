using System;

namespace TemplateObjet.API
{
    /// <summary>
    /// Base64 for URLs (RFC 4648 §5): '-' and '_' instead of '+' and '/', without the '='
    /// padding.
    /// </summary>
    public static class Base64URLExtension
    {
        public static string ToBase64UrlString(this byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Also reads text that kept its padding.
        /// </summary>
        public static byte[] FromBase64UrlString(this string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/').TrimEnd('=');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
