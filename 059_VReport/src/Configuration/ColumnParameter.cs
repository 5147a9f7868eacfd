using System.Collections.Generic;
using System.Linq;
using VReport.Constantes;
using VReport.ReportDatas;

namespace VReport.Configuration
{
    /// <summary>
    /// A value column of a report. Its value sits at DataStockIndex in the data of each line; a
    /// column split by a detail element (sizes, colours...) also has one value per key of that
    /// element, found through ExDataInfos.
    /// </summary>
    public class ColumnParameter : VisualElementParameter
    {
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Index of the column's value in DataSetLine.ColumnsDatas.
        /// </summary>
        public int DataStockIndex { get; set; }

        /// <summary>
        /// Element whose keys split the column; null when the column is not split.
        /// </summary>
        public VisualElementParameter DetailsElement { get; set; }

        /// <summary>
        /// For each key of DetailsElement, where its value is stored.
        /// </summary>
        public readonly Dictionary<object, ExDataInfo> ExDataInfos = new Dictionary<object, ExDataInfo>();

        public ColumnParameter(string Title, ElementFieldType Type, int DataStockIndex)
            : base(Title, Type)
        {
            this.DataStockIndex = DataStockIndex;
        }

        /// <summary>
        /// The keys of ExDataInfos in their natural order, the order of the split columns.
        /// </summary>
        public IEnumerable<object> ExDataInfosSortedKeys
        {
            get { return ExDataInfos.Keys.OrderBy(k => k, Comparer<object>.Default).ToList(); }
        }

        /// <summary>
        /// A value of one detail key of the column, shown as the column's own values.
        /// </summary>
        public FormatedValue DetailedFormat(object Data)
        {
            return Format(Data);
        }
    }
}
