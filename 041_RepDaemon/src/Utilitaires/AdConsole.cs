/*
 * Declares three console output kinds and, in the nested AdConsole namespace, eight console
 * colours, each given an explicit numeric value from 0 to 7.
 */
using RepDaemon.Utilitaires.AdConsole;

namespace RepDaemon.Utilitaires
{
    public enum ConsoleTypes
    {
        Standard = 0,
        WindowsColored = 1,
        TermColored = 2
    }

    namespace AdConsole
    {
        /// <summary>
        /// Collection des couleurs proposées par les consoles WINDOWS
        /// </summary>
        public enum AdConsoleColors
        {
            Black = 0,
            Blue = 1,
            Green = 2,
            Cyan = 3,
            Red = 4,
            Magenta = 5,
            Yellow = 6,
            Grey = 7
        }
    }
}
