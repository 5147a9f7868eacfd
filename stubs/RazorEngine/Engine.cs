// Stand-in for the RazorEngine template library (not served for net48): renders the page templates
// of the web controllers. It knows only what those templates use: @Model.Member(.Member...)
// replaced by the value of the model's member, and @@ for a literal @.
namespace RazorEngine
{
    using RazorEngine.Templating;

    /// <summary>
    /// The engine used by default
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The template service in use
        /// </summary>
        public static IRazorEngineService Razor { get; set; } = RazorEngineService.Create(new Configuration.TemplateServiceConfiguration());
    }
}
