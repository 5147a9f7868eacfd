// Stand-in for PdfSharp.Drawing.XGraphics of PDFsharp's GDI+ flavour, which no package registry
// serves (the served PDFsharp and PdfSharpCore lack XGraphics.FromGraphics): a thin wrapper that
// draws on a System.Drawing.Graphics, with the members the program calls.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PdfSharp.Drawing
{
    /// <summary>
    /// Drawing surface over a GDI+ Graphics; transformations apply to the Graphics itself.
    /// </summary>
    public class XGraphics
    {
        private readonly Graphics _Graphics;

        private XGraphics(Graphics graphics)
        {
            _Graphics = graphics;
        }

        /// <summary>
        /// Draws on the Graphics given, in its own units; the page size is not needed for that.
        /// </summary>
        public static XGraphics FromGraphics(Graphics Graphics, XSize Size)
        {
            return new XGraphics(Graphics);
        }

        public XSmoothingMode SmoothingMode
        {
            get { return XSmoothingMode.HighQuality; }
            set { _Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality; }
        }

        public void TranslateTransform(double Dx, double Dy)
        {
            _Graphics.TranslateTransform((float)Dx, (float)Dy, MatrixOrder.Prepend);
        }

        public void ScaleTransform(double ScaleX, double ScaleY)
        {
            _Graphics.ScaleTransform((float)ScaleX, (float)ScaleY, MatrixOrder.Prepend);
        }

        /// <summary>
        /// Rotates by an angle in degrees, clockwise.
        /// </summary>
        public void RotateTransform(double Angle)
        {
            _Graphics.RotateTransform((float)Angle, MatrixOrder.Prepend);
        }

        public void DrawRectangle(Pen Pen, XRect Rect)
        {
            _Graphics.DrawRectangle(Pen, (float)Rect.X, (float)Rect.Y, (float)Rect.Width, (float)Rect.Height);
        }
    }
}
