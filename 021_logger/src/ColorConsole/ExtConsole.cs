/*
 * Base for console colour setters; the one-argument overload forwards with brightColours false.
 */
using System.Linq;

namespace logger.ColorConsole
{
    public abstract class ExtConsole
    {
        public abstract void SetDefaultForeGroundColour();
        public abstract void SetForeGroundColour(AdConsoleColors Color, bool brightColours);
#region Converted from optional parameters.
        public void SetForeGroundColour(AdConsoleColors Color)
        {
            SetForeGroundColour(Color, false);
        }
#endregion
    }
}
