namespace EmbeddedHttpServer
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Une adresse d'écoute du serveur : adresse IP, port et chiffrement SSL
    /// </summary>
    public struct ListenAddressDirective : IEquatable<ListenAddressDirective>
    {
        /// <summary>
        /// Adresse IP d'écoute
        /// </summary>
        public readonly IPAddress Address;

        /// <summary>
        /// Port d'écoute
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// Vrai si les connexions sur cette adresse sont chiffrées (https)
        /// </summary>
        public readonly bool SSL;

        /// <summary>
        /// Construire une adresse d'écoute
        /// </summary>
        public ListenAddressDirective(IPAddress address, int port, bool ssl)
        {
            Address = address;
            Port = port;
            SSL = ssl;
        }

        /// <summary>
        /// Lit une adresse de la forme http://adresse:port/ ou https://adresse:port/. Les noms d'hôte sont résolus, et
        /// « * », « + » ou « 0.0.0.0 » désignent toutes les adresses IPv4.
        /// </summary>
        public static ListenAddressDirective Parse(string uri)
        {
            var parsed = new Uri(uri.Replace("://*", "://0.0.0.0").Replace("://+", "://0.0.0.0"));
            bool ssl = parsed.Scheme == Uri.UriSchemeHttps;
            int port = parsed.IsDefaultPort ? (ssl ? 443 : 80) : parsed.Port;
            string host = parsed.Host.Trim('[', ']');

            if (!IPAddress.TryParse(host, out IPAddress address))
            {
                address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?? Dns.GetHostAddresses(host)[0];
            }

            return new ListenAddressDirective(address, port, ssl);
        }

        /// <summary>
        /// Forme http://adresse:port ou https://adresse:port
        /// </summary>
        public override string ToString()
        {
            string host = Address == null ? "?" : (Address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + Address + "]" : Address.ToString());
            return (SSL ? "https://" : "http://") + host + ":" + Port;
        }

        public bool Equals(ListenAddressDirective other)
        {
            return Equals(Address, other.Address) && Port == other.Port && SSL == other.SSL;
        }

        public override bool Equals(object obj)
        {
            return obj is ListenAddressDirective other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((Address?.GetHashCode() ?? 0) * 397) ^ (Port * 2) ^ (SSL ? 1 : 0);
        }
    }
}
