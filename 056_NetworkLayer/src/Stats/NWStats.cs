using System;

namespace NetworkLayer.Stats
{
    /// <summary>
    /// Compteur d'une grandeur (octets, opérations, erreurs…) : total depuis la création et
    /// moyenne par seconde sur les dernières secondes.
    /// </summary>
    public class NWStats
    {
        readonly int _Seconds;
        readonly long[] _Values;
        readonly long[] _Stamps;
        long _Total;
        readonly object _Sync = new object();

        /// <param name="seconds">Number of seconds the average per second is taken over.</param>
        public NWStats(int seconds)
        {
            _Seconds = Math.Max(1, seconds);
            _Values = new long[_Seconds];
            _Stamps = new long[_Seconds];
        }

        public void Collect(long value)
        {
            long now = CurrentSecond();
            lock (_Sync)
            {
                int slot = (int)(now % _Seconds);
                if (_Stamps[slot] != now)
                {
                    _Stamps[slot] = now;
                    _Values[slot] = 0;
                }
                _Values[slot] += value;
                _Total += value;
            }
        }

        /// <summary>
        /// Average per second over the last seconds (the current one included).
        /// </summary>
        public long ValuePerSecond
        {
            get
            {
                long now = CurrentSecond();
                long sum = 0;
                lock (_Sync)
                {
                    for (int i = 0; i < _Seconds; i++)
                        if (now - _Stamps[i] < _Seconds)
                            sum += _Values[i];
                }
                return sum / _Seconds;
            }
        }

        public long TotalValue
        {
            get { lock (_Sync) return _Total; }
        }

        static long CurrentSecond()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
        }
    }
}
