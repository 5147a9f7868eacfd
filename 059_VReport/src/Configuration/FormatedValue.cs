using System.Drawing;

namespace VReport.Configuration
{
    /// <summary>
    /// A value of a report as shown: its text and the side it is aligned to.
    /// </summary>
    public class FormatedValue
    {
        public readonly string Text;

        /// <summary>
        /// Near for texts, Far for numbers.
        /// </summary>
        public readonly StringAlignment Alignment;

        public FormatedValue(string Text, StringAlignment Alignment)
        {
            this.Text = Text ?? "";
            this.Alignment = Alignment;
        }
    }
}
