using System.ComponentModel;

namespace AvTextBox
{
    public partial class AvRechFile
    {
        /// <summary>
        /// Number of the row chosen in TableToUse ("" for none).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ChoixNo { get; set; } = "";
    }
}
