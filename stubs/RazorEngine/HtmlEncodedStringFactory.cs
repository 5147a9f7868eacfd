// Stand-in for the RazorEngine template library: values written HTML-encoded.
namespace RazorEngine.Text
{
    using System.Net;

    /// <summary>
    /// Writes values HTML-encoded
    /// </summary>
    public class HtmlEncodedStringFactory : IEncodedStringFactory
    {
        public string CreateEncodedString(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString() ?? "");
        }
    }
}
