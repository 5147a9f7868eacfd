using VReport.Constantes;

namespace VReport.Configuration
{
    /// <summary>
    /// A grouping level of a report: the lines of that level are the totals of one key (a store,
    /// a family...).
    /// </summary>
    public class LevelParameter : VisualElementParameter
    {
        public LevelParameter(string Title, ElementFieldType Type)
            : base(Title, Type)
        {
        }
    }
}
