namespace RepCommon
{
    /// <summary>
    /// Codes d'anomalie de réplication.
    /// </summary>
    public static class RepAnomalies
    {
        public const uint ReplicateurCivilDefault = 0x02000082;
    }
}
