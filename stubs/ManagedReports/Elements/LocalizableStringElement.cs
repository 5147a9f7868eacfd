// Stand-in for a translated text of the ManagedReports report engine
// (ManagedReports.Elements.LocalizableStringElement), whose engine is not part of the shipped source.
namespace ManagedReports.Elements
{
    /// <summary>
    /// Texte dans une langue : C the language («fr»), T the text.
    /// </summary>
    public class LocalizableStringElement
    {
        public string C = "";
        public string T = "";
    }
}
