namespace NetworkLayer.Stats
{
    /// <summary>
    /// Un sens d'une liaison : les octets transmis, aussi comptés dans le même sens de la liaison
    /// parente.
    /// </summary>
    public class VNWLinkStats
    {
        const int AverageSeconds = 5;

        readonly VNWLinkStats _Parent;

        public readonly NWStats VolumeTransmitted = new NWStats(AverageSeconds);

        public VNWLinkStats(VNWLinkStats parent)
        {
            _Parent = parent;
        }

        public void Collect(long bytes)
        {
            VolumeTransmitted.Collect(bytes);
            _Parent?.Collect(bytes);
        }
    }
}
