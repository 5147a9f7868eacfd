namespace logger.ColorConsole
{
    /// <summary>
    /// Console colours; values 0 to 7 are the Windows console colour codes.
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
