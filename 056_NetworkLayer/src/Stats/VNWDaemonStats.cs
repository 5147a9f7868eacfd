namespace NetworkLayer.Stats
{
    /// <summary>
    /// Statistiques d'un service : le trafic de toutes ses liaisons et les échecs
    /// d'identification.
    /// </summary>
    public class VNWDaemonStats : VNWLinkDuplexStats
    {
        const int AverageSeconds = 60;

        public readonly NWStats LoginError = new NWStats(AverageSeconds);

        public VNWDaemonStats(string name)
            : base(null, name)
        {
        }
    }
}
