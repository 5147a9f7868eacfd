// Stand-in for PdfSharp.Drawing.XSmoothingMode of PDFsharp's GDI+ flavour, which no package
// registry serves (the served PDFsharp and PdfSharpCore lack XGraphics.FromGraphics).
namespace PdfSharp.Drawing
{
    /// <summary>
    /// Anti-aliasing of lines and curves.
    /// </summary>
    public enum XSmoothingMode
    {
        HighQuality,
    }
}
