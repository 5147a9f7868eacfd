// Stand-in for the RazorEngine template library: the view bag of a template run (unused here).
namespace RazorEngine.Templating
{
    /// <summary>
    /// Extra values given to a template run
    /// </summary>
    public class DynamicViewBag
    {
    }
}
