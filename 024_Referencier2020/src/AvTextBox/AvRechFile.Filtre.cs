using System.ComponentModel;

namespace AvTextBox
{
    public partial class AvRechFile
    {
        /// <summary>
        /// Row the lookup is limited to the links of (the supplier whose brands are looked up);
        /// "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Filtre { get; set; } = "";

        /// <summary>
        /// SQL condition ("AND ...") added to the lookup's query; "" for none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SQLAddCondition { get; set; } = "";
    }
}
