/*
 * Five operation counters split by source and direction; being readonly, each NWStatsQtySize
 * object is created once per instance and never replaced.
 */
using NetworkLayer.Stats;

namespace RepDaemon.Utilitaires
{
    public class ReplicationStats
    {
        public readonly NWStatsQtySize NbOpReceivedFromTA = new NWStatsQtySize();
        public readonly NWStatsQtySize NbOpReceivedFromChilds = new NWStatsQtySize();
        public readonly NWStatsQtySize NbOpReceivedFromParent = new NWStatsQtySize();
        public readonly NWStatsQtySize NbOpPushedToChilds = new NWStatsQtySize();
        public readonly NWStatsQtySize NbOpPushedToParent = new NWStatsQtySize();
    }
}
