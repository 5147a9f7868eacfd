using VReport.Constantes;

namespace VReport.Configuration
{
    /// <summary>
    /// A detail under the last grouping level of a report: the lines of the finest grain.
    /// </summary>
    public class DetailParameter : VisualElementParameter
    {
        public DetailParameter(string Title, ElementFieldType Type)
            : base(Title, Type)
        {
        }
    }
}
