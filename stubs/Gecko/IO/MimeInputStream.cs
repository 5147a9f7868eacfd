// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;
using System.Collections.Generic;

namespace Gecko.IO
{
    /// <summary>
    /// Data posted with a navigation: its headers and body.
    /// </summary>
    public class MimeInputStream : IDisposable
    {
        private MimeInputStream()
        {
        }

        public static MimeInputStream Create()
        {
            return new MimeInputStream();
        }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public string Data { get; private set; } = "";

        public void AddHeader(string Name, string Value)
        {
            Headers[Name] = Value;
        }

        public void SetData(string Data)
        {
            this.Data = Data ?? "";
        }

        public void Dispose()
        {
        }
    }
}
