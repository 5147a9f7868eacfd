namespace logger
{
    /// <summary>
    /// Codes d'erreur de logique interne.
    /// </summary>
    public static class DevLogicalCode
    {
        public const uint InternalLogic = 0x02000084;
        public const uint ChallengeGeneration = 0x02000085;
    }
}
