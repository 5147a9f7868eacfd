namespace NetworkLayer.Stats
{
    /// <summary>
    /// Statistiques d'une liaison dans les deux sens. A link made with a parent (the totals of
    /// its kind of link, of the daemon…) is counted in the parent too.
    /// </summary>
    public class VNWLinkDuplexStats
    {
        public readonly string Name;
        public readonly VNWLinkStats Send;
        public readonly VNWLinkStats Receive;

        public VNWLinkDuplexStats(VNWLinkDuplexStats parent, string name)
        {
            Name = name;
            Send = new VNWLinkStats(parent?.Send);
            Receive = new VNWLinkStats(parent?.Receive);
        }
    }
}
