// Stand-in for the RazorEngine template library: the configuration of a template service.
namespace RazorEngine.Configuration
{
    using RazorEngine.Text;

    /// <summary>
    /// Configuration of a template service
    /// </summary>
    public class TemplateServiceConfiguration
    {
        /// <summary>
        /// Language of the code of the templates
        /// </summary>
        public Language Language { get; set; } = Language.CSharp;

        /// <summary>
        /// How the values written by the templates are encoded (HTML-encoded by default)
        /// </summary>
        public IEncodedStringFactory EncodedStringFactory { get; set; } = new HtmlEncodedStringFactory();
    }
}
