// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System.Collections.Generic;

namespace Gecko
{
    /// <summary>
    /// The engine's preferences, kept in memory by name.
    /// </summary>
    public class GeckoPreferences
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        /// <summary>
        /// The user's preferences.
        /// </summary>
        public static GeckoPreferences User { get; } = new GeckoPreferences();

        /// <summary>
        /// A preference's value, null when it was never set.
        /// </summary>
        public object this[string Name]
        {
            get { lock (_Values) return _Values.TryGetValue(Name, out object v) ? v : null; }
            set { lock (_Values) _Values[Name] = value; }
        }
    }
}
