// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;

namespace Gecko
{
    [Flags]
    public enum CertOverride
    {
        Untrusted = 1,
        Mismatch = 2,
        Time = 4,
    }
}
