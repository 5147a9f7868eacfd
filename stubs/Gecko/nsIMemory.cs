// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
namespace Gecko
{
    /// <summary>
    /// The engine's memory service; there is no heap to minimise.
    /// </summary>
    public class nsIMemory
    {
        public void HeapMinimize(bool Immediate)
        {
        }
    }
}
