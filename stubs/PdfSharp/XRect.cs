// Stand-in for PdfSharp.Drawing.XRect of PDFsharp's GDI+ flavour, which no package registry
// serves (the served PDFsharp and PdfSharpCore lack XGraphics.FromGraphics).
namespace PdfSharp.Drawing
{
    /// <summary>
    /// A rectangle in the units of the XGraphics it is drawn on.
    /// </summary>
    public struct XRect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public XRect(double X, double Y, double Width, double Height)
        {
            this.X = X;
            this.Y = Y;
            this.Width = Width;
            this.Height = Height;
        }
    }
}
