// Stand-in for PdfSharp.Drawing.XUnit of PDFsharp's GDI+ flavour, which no package registry
// serves (the served PDFsharp and PdfSharpCore lack XGraphics.FromGraphics).
namespace PdfSharp.Drawing
{
    /// <summary>
    /// A length, kept in points (72 to the inch).
    /// </summary>
    public struct XUnit
    {
        private readonly double _Points;

        private XUnit(double points)
        {
            _Points = points;
        }

        public static XUnit FromPoint(double Points)
        {
            return new XUnit(Points);
        }

        public double Inch
        {
            get { return _Points / 72.0; }
        }
    }
}
