using System.Windows.Forms;

namespace MelnoBex
{
    /// <summary>
    /// Column of a VListView, whose cells may be aligned apart from its header text.
    /// </summary>
    public class VColumnHeader : ColumnHeader
    {
        /// <summary>
        /// Alignment of the cells of the column; TextAlign stays the header's.
        /// </summary>
        public HorizontalAlignment ColAlign { get; set; } = HorizontalAlignment.Left;
    }
}
