// Stand-in for the RazorEngine template library: how written values are encoded.
namespace RazorEngine.Text
{
    /// <summary>
    /// Encodes the values that a template writes
    /// </summary>
    public interface IEncodedStringFactory
    {
        string CreateEncodedString(object value);
    }
}
