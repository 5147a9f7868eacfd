// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
namespace Gecko
{
    /// <summary>
    /// The engine's start-up and services. Initialize never fails and loads nothing.
    /// </summary>
    public static class Xpcom
    {
        /// <summary>
        /// True once Initialize has been called.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Folder of the browser profile; "" as no profile is kept.
        /// </summary>
        public static string ProfileDirectory { get { return ""; } }

        public static void Initialize(string BinDirectory)
        {
            IsInitialized = true;
        }

        /// <summary>
        /// A service by its contract id: a new stand-in of the type asked for.
        /// </summary>
        public static T GetService<T>(string ContractId) where T : new()
        {
            return new T();
        }
    }
}
