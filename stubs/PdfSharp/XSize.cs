// Stand-in for PdfSharp.Drawing.XSize of PDFsharp's GDI+ flavour, which no package registry
// serves (the served PDFsharp and PdfSharpCore lack XGraphics.FromGraphics).
namespace PdfSharp.Drawing
{
    /// <summary>
    /// A size in points.
    /// </summary>
    public struct XSize
    {
        public double Width;
        public double Height;

        public XSize(double Width, double Height)
        {
            this.Width = Width;
            this.Height = Height;
        }
    }
}
