// Stand-in for the EdgeColorType enum of the third-party System.Drawing.PieChart library (3-D pie
// charts), which no package registry serves; only the members the program uses.
namespace System.Drawing.PieChart
{
    /// <summary>
    /// Colour of the edges of the slices, from the colour of each slice.
    /// </summary>
    public enum EdgeColorType
    {
        /// <summary>
        /// Black on light slices, white on dark ones.
        /// </summary>
        Contrast,

        /// <summary>
        /// A darker shade of the slice.
        /// </summary>
        DarkerThanSurface,
    }
}
