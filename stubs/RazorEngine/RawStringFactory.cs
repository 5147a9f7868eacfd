// Stand-in for the RazorEngine template library: values written as they are.
namespace RazorEngine.Text
{
    /// <summary>
    /// Writes values as they are (no encoding)
    /// </summary>
    public class RawStringFactory : IEncodedStringFactory
    {
        public string CreateEncodedString(object value)
        {
            return value?.ToString() ?? "";
        }
    }
}
