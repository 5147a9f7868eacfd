/*
 * Sets the console foreground colour by writing ANSI escape sequences to standard output, for
 * terminals that interpret them. When AlwaysBright is true, the bright flag is forced on for every
 * colour.
 */
using System;

namespace logger.ColorConsole
{
    public class TermConsole : ExtConsole
    {
        bool AlwaysBright;

        public TermConsole()
        {
        }

        public TermConsole(bool AlwaysBright)
        {
            this.AlwaysBright = AlwaysBright;
        }
		
	
        public override void SetDefaultForeGroundColour()
        {
            // ESC[0m resets all text attributes to the terminal default.
            Console.Write(((char)'\x001b').ToString() + "[0m");
        }

        public override void SetForeGroundColour(AdConsoleColors Color, bool brightColours)
        {
            if (AlwaysBright)
                brightColours = true;
            // Builds ESC[0;<code>[;1]m. For example, bright Red gives ESC[0;31;1m. A colour with
            // no case below writes no code, giving ESC[0;m.
            Console.Write(((char)'\x001b').ToString() + "[0;");
            switch (Color)
            {
                case AdConsoleColors.Black:
                    Console.Write("30");
                    break;

                case AdConsoleColors.Blue:
                    Console.Write("34");
                    break;

                case AdConsoleColors.Cyan:
                    Console.Write("36");
                    break;

                case AdConsoleColors.Green:
                    Console.Write("32");
                    break;

                case AdConsoleColors.Grey:
                    Console.Write("37");
                    break;

                case AdConsoleColors.Magenta:
                    Console.Write("35");
                    break;

                case AdConsoleColors.Red:
                    Console.Write("31");
                    break;

                case AdConsoleColors.Yellow:
                    Console.Write("33");
                    break;
            }
            // The ;1 attribute selects bold, which most terminals render as the bright variant of
            // the colour.
            if (brightColours)
            {
                Console.Write(";1");
            }
            Console.Write("m");
        }
    }
}
