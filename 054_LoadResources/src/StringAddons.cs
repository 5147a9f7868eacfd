namespace LoadResources
{
    /// <summary>
    /// Helpers on the texts of the language pack.
    /// </summary>
    public static class StringAddons
    {
        /// <summary>
        /// The text, as a text to translate when shown.
        /// </summary>
        public static LString ToLString(this string text)
        {
            return LString.From(text);
        }
    }
}
