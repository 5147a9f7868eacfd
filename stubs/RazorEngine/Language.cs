// Stand-in for the RazorEngine template library: the language of the code in the templates.
namespace RazorEngine
{
    /// <summary>
    /// Language of the code of a template
    /// </summary>
    public enum Language
    {
        CSharp,
        VisualBasic
    }
}
