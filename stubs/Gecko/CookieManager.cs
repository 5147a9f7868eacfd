// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System.Collections.Generic;

namespace Gecko
{
    /// <summary>
    /// The engine's cookies, kept in memory by host, path and name.
    /// </summary>
    public static class CookieManager
    {
        private static readonly Dictionary<string, string> _Cookies = new Dictionary<string, string>();

        public static void Add(string Host, string Path, string Name, string Value, bool IsSecure, bool IsHttpOnly, bool IsSession, long Expiry)
        {
            lock (_Cookies)
                _Cookies[Key(Host, Path, Name)] = Value;
        }

        public static void Remove(string Host, string Name, string Path, bool Blocked)
        {
            lock (_Cookies)
                _Cookies.Remove(Key(Host, Path, Name));
        }

        /// <summary>
        /// A cookie's value, null when there is none.
        /// </summary>
        public static string Get(string Host, string Path, string Name)
        {
            lock (_Cookies)
                return _Cookies.TryGetValue(Key(Host, Path, Name), out string v) ? v : null;
        }

        static string Key(string Host, string Path, string Name)
        {
            return Host + "\n" + Path + "\n" + Name;
        }
    }
}
