// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;
using Gecko.Certificates;

namespace Gecko.Events
{
    /// <summary>
    /// A server's certificate was refused; the stand-in checks none, so this is never raised.
    /// </summary>
    public class GeckoNSSErrorEventArgs : EventArgs
    {
        public GeckoNSSErrorEventArgs(Uri Uri, Certificate Certificate)
        {
            this.Uri = Uri;
            this.Certificate = Certificate;
        }

        public Uri Uri { get; private set; }

        public Certificate Certificate { get; private set; }
    }
}
