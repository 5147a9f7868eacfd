namespace logger
{
    /// <summary>
    /// Codes d'erreur généraux.
    /// </summary>
    public static class UErrC
    {
        public const uint RepAnomalie = 0x02000083;
    }
}
