// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
namespace Gecko.Certificates
{
    /// <summary>
    /// The engine's certificate store; empty.
    /// </summary>
    public static class CertificateDatabase
    {
        public static Certificate[] GetCerts()
        {
            return new Certificate[0];
        }
    }
}
