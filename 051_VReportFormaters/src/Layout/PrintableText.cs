using System.Drawing;

namespace VReport.Formaters.Layout
{
    /// <summary>
    /// A text placed on a page, its bounds in hundredths of an inch.
    /// </summary>
    public class PrintableText
    {
        public string Text;
        public RectangleF Bounds;

        /// <summary>
        /// Size of the characters, in points.
        /// </summary>
        public float FontSize;

        public bool Bold;
        public StringAlignment Alignment;

        public PrintableText(string Text, RectangleF Bounds, float FontSize, bool Bold, StringAlignment Alignment)
        {
            this.Text = Text ?? "";
            this.Bounds = Bounds;
            this.FontSize = FontSize;
            this.Bold = Bold;
            this.Alignment = Alignment;
        }
    }
}
