namespace TemplateObjet.API
{
    /// <summary>
    /// Shortens texts for journals.
    /// </summary>
    public static class StringTruncExtension
    {
        /// <summary>
        /// The text cut to maxLength characters, its last character replaced by the ellipsis when
        /// it is cut.
        /// </summary>
        public static string Trunc(this string text, int maxLength, char ellipsis = '…')
        {
            if (text == null || text.Length <= maxLength)
                return text;
            return text.Substring(0, maxLength - 1) + ellipsis;
        }
    }
}
