// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;

namespace Gecko.Events
{
    /// <summary>
    /// A navigation failed: the address asked for and why.
    /// </summary>
    public class GeckoNavigationErrorEventArgs : EventArgs
    {
        public GeckoNavigationErrorEventArgs(string Uri, string Message)
        {
            this.Uri = Uri;
            this.Message = Message;
        }

        public string Uri { get; private set; }

        public string Message { get; private set; }
    }
}
