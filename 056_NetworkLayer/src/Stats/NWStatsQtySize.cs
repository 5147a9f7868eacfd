namespace NetworkLayer.Stats
{
    /// <summary>
    /// Nombre et volume (octets) d'éléments transmis, par seconde.
    /// </summary>
    public class NWStatsQtySize
    {
        const int AverageSeconds = 5;

        readonly NWStats _Qty = new NWStats(AverageSeconds);
        readonly NWStats _Size = new NWStats(AverageSeconds);

        public void Collect(long qty, long size)
        {
            _Qty.Collect(qty);
            _Size.Collect(size);
        }

        public long QtyPerSecond
        {
            get { return _Qty.ValuePerSecond; }
        }

        public long SizePerSecond
        {
            get { return _Size.ValuePerSecond; }
        }
    }
}
