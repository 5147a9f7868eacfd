// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
namespace Gecko
{
    /// <summary>
    /// The page shown: its HTML when it was given by LoadHtml, "" after a navigation, as nothing
    /// is loaded.
    /// </summary>
    public class GeckoDocument
    {
        public GeckoDocument(string Html, string Title)
        {
            this.Html = Html ?? "";
            this.Title = Title ?? "";
        }

        public string Html { get; private set; }

        public string Title { get; private set; }
    }
}
