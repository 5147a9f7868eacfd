/*
 * Switches the console's foreground colour through ExtConsole, with two implementations.
 * TermConsole writes ANSI escape sequences to standard output, and WindowsConsole calls the Win32
 * console API on the standard output handle. Callers call SetForeGroundColour before writing text
 * and SetDefaultForeGroundColour to restore it; the one-argument overload requests the non-bright
 * variant. The AlwaysBright flag overrides whatever brightness is requested.
 */
using System;
using System.Runtime.InteropServices;

namespace RepDaemon.Utilitaires.AdConsole
{

    public abstract class ExtConsole
    {
        public abstract void SetDefaultForeGroundColour();

        public abstract void SetForeGroundColour(AdConsoleColors Color, bool brightColours);

        public void SetForeGroundColour(AdConsoleColors Color)
        {
            SetForeGroundColour(Color, false);
        }
    }

    /// <summary>
    /// Gestion de la couleur d'un shell tout support posix sous linux en mode terminal
    /// </summary>
    public class TermConsole : ExtConsole
    {

        /// <summary>
        /// When true, every colour request is forced to its bright variant, whatever the caller
        /// passes.
        /// </summary>
        bool AlwaysBright = false;

        public TermConsole()
        {
        }

        public TermConsole(bool AlwaysBright)
        {
            this.AlwaysBright = AlwaysBright;
        }

        public override void SetDefaultForeGroundColour()
        {
            Char escChar = (Char)27;
            // The SGR reset code clears all attributes, so later output uses the terminal's own
            // default colours.
            Console.Write(escChar + "[0m");
        }

        public override void SetForeGroundColour(AdConsoleColors Color, bool brightColours)
        {
            if (AlwaysBright)
                brightColours = true;

            Char escChar = (Char)27;

            // The leading 0 resets attributes first, so an earlier bright setting does not carry
            // into the new colour; for example, bright Red writes ESC[0;31;1m.
            Console.Write(escChar + "[0;");

            // A colour not listed here writes no code, leaving ESC[0;m (plus ;1 if bright), which
            // acts as a plain reset.
            switch (Color)
            {
                case AdConsoleColors.Black:
                    Console.Write("30"); break;
                case AdConsoleColors.Blue:
                    Console.Write("34"); break;
                case AdConsoleColors.Cyan:
                    Console.Write("36"); break;
                case AdConsoleColors.Green:
                    Console.Write("32"); break;
                case AdConsoleColors.Grey:
                    Console.Write("37"); break;
                case AdConsoleColors.Magenta:
                    Console.Write("35"); break;
                case AdConsoleColors.Red:
                    Console.Write("31"); break;
                case AdConsoleColors.Yellow:
                    Console.Write("33"); break;
            }
            if (brightColours) Console.Write(";1");
            Console.Write("m");
        }


    }

    public class WindowsConsole : ExtConsole
    {

        bool AlwaysBright = false;

        const int STD_INPUT_HANDLE = -10;
        const int STD_OUTPUT_HANDLE = -11;
        const int STD_ERROR_HANDLE = -12;

        [DllImport("Kernel32.dll")]
        static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("Kernel32.dll")]
        static extern bool SetConsoleTextAttribute(
            IntPtr hConsoleOutput,
            int wAttributes);


        public WindowsConsole()
        {
        }

        public WindowsConsole(bool AlwaysBright)
        {
            this.AlwaysBright = AlwaysBright;
        }

        public override void SetDefaultForeGroundColour()
        {
            // This sets Grey, non-bright unless AlwaysBright is set; it does not restore a saved
            // attribute.
            SetForeGroundColour(AdConsoleColors.Grey);
        }

        public override void SetForeGroundColour(AdConsoleColors Color, bool brightColours)
        {
            if (AlwaysBright)
                brightColours = true;

            IntPtr hStdout = GetStdHandle(STD_OUTPUT_HANDLE);

            int col;
            // The enum value is passed directly as the attribute word, and OR-ing in 0x8 sets the
            // Win32 foreground-intensity bit.
            if (brightColours)
                col = ((int)Color) | 0x8;
            else
                col = (int)Color;

            SetConsoleTextAttribute(hStdout, col);
        }
    }

}
