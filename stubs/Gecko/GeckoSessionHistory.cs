// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;
using System.Collections.Generic;

namespace Gecko
{
    /// <summary>
    /// Addresses navigated to, oldest first.
    /// </summary>
    public class GeckoSessionHistory
    {
        internal readonly List<Uri> Entries = new List<Uri>();

        public int Count { get { return Entries.Count; } }
    }
}
