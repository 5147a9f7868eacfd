// Stand-in for the RazorEngine template library: the template service.
namespace RazorEngine.Templating
{
    using System;

    /// <summary>
    /// Compiles and runs templates
    /// </summary>
    public interface IRazorEngineService
    {
        /// <summary>
        /// Renders the template (kept under its key) for the model
        /// </summary>
        string RunCompile(string templateSource, string key, Type modelType, object model, DynamicViewBag viewBag);
    }
}
