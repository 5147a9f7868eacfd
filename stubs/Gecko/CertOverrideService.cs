// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;
using Gecko.Certificates;

namespace Gecko
{
    /// <summary>
    /// Certificate exceptions the user accepted; the stand-in checks no certificate, so it only
    /// tells its handlers.
    /// </summary>
    public class CertOverrideService
    {
        private static readonly CertOverrideService _Service = new CertOverrideService();

        public event EventHandler<CertOverrideEventArgs> ValidityOverride;

        public static CertOverrideService GetService()
        {
            return _Service;
        }

        public void RememberValidityOverride(Uri Url, Certificate Certificate, CertOverride Flags, bool Temporary)
        {
            ValidityOverride?.Invoke(this, new CertOverrideEventArgs(Url));
        }
    }
}
