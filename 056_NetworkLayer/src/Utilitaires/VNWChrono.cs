using System;
using System.Diagnostics;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Chronomètre.
    /// </summary>
    public class VNWChrono
    {
        readonly Stopwatch _Watch = new Stopwatch();

        public void Start()
        {
            _Watch.Restart();
        }

        public void Stop()
        {
            _Watch.Stop();
        }

        /// <summary>
        /// Time between Start and Stop (or now, while running).
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return _Watch.Elapsed; }
        }
    }
}
