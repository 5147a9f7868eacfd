// Stand-in for the ShadowStyle enum of the third-party System.Drawing.PieChart library (3-D pie
// charts), which no package registry serves; only the member the program uses.
namespace System.Drawing.PieChart
{
    /// <summary>
    /// Shadow under the pie.
    /// </summary>
    public enum ShadowStyle
    {
        GradualShadow,
    }
}
