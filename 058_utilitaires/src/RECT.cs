using System.Drawing;
using System.Runtime.InteropServices;

namespace utilitaires
{
    /// <summary>
    /// A rectangle as Win32 gives it: left, top, right and bottom edges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(Rectangle Rectangle)
        {
            Left = Rectangle.Left;
            Top = Rectangle.Top;
            Right = Rectangle.Right;
            Bottom = Rectangle.Bottom;
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }
}
