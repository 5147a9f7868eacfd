using System.Drawing;

namespace MelnoBex.Templates
{
    /// <summary>
    /// Explanation text at the top of a window: a label, with an optional image, that keeps its
    /// own highlight colour whatever the theme.
    /// </summary>
    public class VExplainations : VLabel
    {
        public VExplainations()
        {
            ColorFix = true;
            ForeColor = SystemColors.Highlight;
            ImageAlign = ContentAlignment.TopLeft;
        }
    }
}
