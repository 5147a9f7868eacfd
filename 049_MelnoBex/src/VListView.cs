using System.ComponentModel;
using System.Windows.Forms;

namespace MelnoBex
{
    /// <summary>
    /// List view whose column headers may show icons.
    /// </summary>
    public class VListView : ListView
    {
        /// <summary>
        /// Icons of the column headers, attached by VColumnHeaderCollection.ActiveIcon.
        /// </summary>
        [Description("Images des entêtes de colonnes")]
        [Category("Apparence")]
        [DefaultValue(null)]
        public ImageList HeaderImageList { get; set; }
    }
}
