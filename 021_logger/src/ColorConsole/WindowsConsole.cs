/*
 * Sets the console text colour through the Win32 console API. The enum value is cast and passed
 * directly as the attribute word of the standard output handle. SetDefaultForeGroundColour is
 * plain grey, and AlwaysBright forces the intensity bit on every call.
 */
using System;
using System.Runtime.InteropServices;

namespace logger.ColorConsole
{
    public class WindowsConsole : ExtConsole
    {
        const int STD_INPUT_HANDLE = -10;
        const int STD_OUTPUT_HANDLE = -11;
        const int STD_ERROR_HANDLE = -12;
        bool AlwaysBright;

        public WindowsConsole()
        {
        }

        public WindowsConsole(bool AlwaysBright)
        {
            this.AlwaysBright = AlwaysBright;
        }

        [DllImport("Kernel32.dll", EntryPoint = "GetStdHandle")]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("Kernel32.dll", EntryPoint = "SetConsoleTextAttribute")]
        private static extern bool SetConsoleTextAttribute(IntPtr hConsoleOutput, int wAttributes);

        public override void SetDefaultForeGroundColour()
        {
            SetForeGroundColour(AdConsoleColors.Grey, false);
        }

        public override void SetForeGroundColour(AdConsoleColors Color, bool brightColours)
        {
            if (AlwaysBright)
                brightColours = true;
            // The handle is fetched on each call and not stored, so a standard output that has
            // been redirected since the last call is still used.
            IntPtr Console2 = GetStdHandle(STD_OUTPUT_HANDLE);
            int c;
            // In the console attribute word, the bit with value 8 is the foreground intensity bit,
            // so OR-ing it in brightens the colour. Bits that the enum value does not carry,
            // including the background, are written as zero.
            if (brightColours)
            {
                c = (int)Color | 8;
            }
            else
            {
                c = (int)Color;
            }
            SetConsoleTextAttribute(Console2, c);
        }
    }
}
