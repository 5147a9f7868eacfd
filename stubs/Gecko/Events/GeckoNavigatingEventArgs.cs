// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;

namespace Gecko.Events
{
    public class GeckoNavigatingEventArgs : EventArgs
    {
        public GeckoNavigatingEventArgs(Uri Uri)
        {
            this.Uri = Uri;
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// Set by a handler to stop the navigation.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
