// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;

namespace Gecko.Events
{
    /// <summary>
    /// A mouse event of the page; the stand-in has no page, so this is never raised.
    /// </summary>
    public class DomMouseEventArgs : EventArgs
    {
        public bool CtrlKey { get; set; }

        public bool Handled { get; set; }
    }
}
