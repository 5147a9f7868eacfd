using System;
using System.Runtime.InteropServices;

namespace Win32Types
{
    /// <summary>
    /// Windows messages that the list view uses to put icons in its column headers.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Asks a list view for the handle of its header control.
        /// </summary>
        public const int LVM_GETHEADER = 0x1000 + 31;

        /// <summary>
        /// Gives a header control the image list of its icons.
        /// </summary>
        public const int HDM_SETIMAGELIST = 0x1200 + 8;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
}
