/*
 * Generic serializable base with a TemplateData string; FilterRegex replaces each apostrophe,
 * semicolon, percent sign or backslash with a hyphen.
 */
namespace TemplateObjet
{
	using System;
    using System.ComponentModel.DataAnnotations;

    [Serializable]
    public class SerializableXml<T>
    {
        public static string FilterRegex(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, @"[\'\;\%\\]", "-");
        }

		public string TemplateData { get; set; } = "C'est un beau jour";
    }
}
