using System.Net;

using NetworkLayer.Utilitaires;

namespace RepClient
{
    /// <summary>
    /// Usage d'une URL de configuration comme proxy HTTP
    /// </summary>
    public static class VNWURLExtensions
    {
        /// <summary>
        /// Proxy HTTP hôte:port de l'URL, avec ses identifiants s'il y en a
        /// </summary>
        public static IWebProxy CreateProxyFromURL(this VNWURL url)
        {
            var proxy = new WebProxy(url.Host, url.Port);
            if (!string.IsNullOrEmpty(url.User))
                proxy.Credentials = new NetworkCredential(url.User, url.Password);
            return proxy;
        }
    }
}
