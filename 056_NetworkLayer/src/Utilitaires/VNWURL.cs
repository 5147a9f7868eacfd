using System;
using System.Text;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Adresse de ressource : «protocole://utilisateur:motdepasse@hôte:port/chemin».
    /// <para>Every part is optional. User and password are escaped in the text form, so they may
    /// hold ':', '@' or '/'. The path is stored without its leading '/', so a database URL
    /// «pgsql://u:p@host:5432/base» gives Path = «base». With the «file» protocol the whole text
    /// after «file://» is the path, so «file:///var/zone» gives Path = «/var/zone».</para>
    /// </summary>
    [Serializable]
    public class VNWURL
    {
        const string FileProtocol = "file";

        public string Protocol { get; set; } = "";
        public string Host { get; set; } = "";
        /// <summary>0 when no port is given.</summary>
        public ushort Port { get; set; }
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public string Path { get; set; } = "";

        /// <summary>
        /// The full address, password included.
        /// </summary>
        public override string ToString()
        {
            return Format(true, true);
        }

        /// <summary>
        /// The address with or without its «protocole://» prefix; without it, the text of an
        /// address holding only a host and a port is «hôte:port».
        /// </summary>
        public string ToString(bool withProtocol)
        {
            return Format(withProtocol, true);
        }

        /// <summary>
        /// The full address with the password masked, for journals.
        /// </summary>
        public string ToSecureString()
        {
            return Format(true, false);
        }

        string Format(bool withProtocol, bool withPassword)
        {
            var sb = new StringBuilder();
            if (withProtocol && !string.IsNullOrEmpty(Protocol))
                sb.Append(Protocol).Append("://");

            if (string.Equals(Protocol, FileProtocol, StringComparison.OrdinalIgnoreCase))
                return sb.Append(Path).ToString();

            if (!string.IsNullOrEmpty(User))
            {
                sb.Append(Uri.EscapeDataString(User));
                if (!string.IsNullOrEmpty(Password))
                    sb.Append(':').Append(withPassword ? Uri.EscapeDataString(Password) : "****");
                sb.Append('@');
            }

            // An IPv6 literal is bracketed so that its colons are not read as the port separator.
            if (Host != null && Host.IndexOf(':') >= 0)
                sb.Append('[').Append(Host).Append(']');
            else
                sb.Append(Host);

            if (Port > 0)
                sb.Append(':').Append(Port);

            if (!string.IsNullOrEmpty(Path))
                sb.Append('/').Append(Path);

            return sb.ToString();
        }

        /// <summary>
        /// Copie indépendante de l'adresse.
        /// </summary>
        public VNWURL Clone()
        {
            return (VNWURL)MemberwiseClone();
        }

        /// <summary>
        /// Lit une adresse écrite par ToString. A text without «://» has no protocol.
        /// </summary>
        public static VNWURL FromString(string url)
        {
            var result = new VNWURL();
            if (string.IsNullOrEmpty(url))
                return result;

            string rest = url.Trim();
            int protocolEnd = rest.IndexOf("://", StringComparison.Ordinal);
            if (protocolEnd >= 0)
            {
                result.Protocol = rest.Substring(0, protocolEnd);
                rest = rest.Substring(protocolEnd + 3);
            }

            if (string.Equals(result.Protocol, FileProtocol, StringComparison.OrdinalIgnoreCase))
            {
                result.Path = rest;
                return result;
            }

            // The authority ends at the first '/' that follows the credentials.
            int at = rest.LastIndexOf('@', rest.IndexOf('/') < 0 ? rest.Length - 1 : rest.IndexOf('/'));
            if (at >= 0)
            {
                string credentials = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
                int colon = credentials.IndexOf(':');
                if (colon >= 0)
                {
                    result.User = Uri.UnescapeDataString(credentials.Substring(0, colon));
                    result.Password = Uri.UnescapeDataString(credentials.Substring(colon + 1));
                }
                else
                    result.User = Uri.UnescapeDataString(credentials);
            }

            int slash = rest.IndexOf('/');
            string hostPort = rest;
            if (slash >= 0)
            {
                result.Path = rest.Substring(slash + 1);
                hostPort = rest.Substring(0, slash);
            }

            string port = "";
            if (hostPort.StartsWith("["))
            {
                int close = hostPort.IndexOf(']');
                result.Host = hostPort.Substring(1, close - 1);
                if (close + 1 < hostPort.Length && hostPort[close + 1] == ':')
                    port = hostPort.Substring(close + 2);
            }
            else
            {
                int colon = hostPort.LastIndexOf(':');
                if (colon >= 0)
                {
                    result.Host = hostPort.Substring(0, colon);
                    port = hostPort.Substring(colon + 1);
                }
                else
                    result.Host = hostPort;
            }

            if (port != "")
                result.Port = ushort.Parse(port);

            return result;
        }
    }
}
