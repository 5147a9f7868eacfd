using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Ce que l'on peut dire d'une adresse réseau.
    /// </summary>
    public static class VNWNetworks
    {
        /// <summary>
        /// The host (name or address) is this machine: loopback or one of its interfaces. A name
        /// that does not resolve is not.
        /// </summary>
        public static bool IsLocalMachine(string host)
        {
            IPAddress[] addresses;
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                addresses = new[] { address };
            else
            {
                try
                {
                    addresses = Dns.GetHostAddresses(host);
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            return addresses.Any(IsLocalMachine);
        }

        public static bool IsLocalMachine(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (IPAddress.IsLoopback(address))
                return true;
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Any(u => u.Address.Equals(address));
        }

        /// <summary>
        /// Path to an address: this machine, a private network (10/8, 172.16/12, 192.168/16,
        /// 169.254/16, IPv6 link-local, site-local and fc00::/7), or Internet.
        /// </summary>
        public static VNWTypeNetPath GetNetPath(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (IsLocalMachine(address))
                return VNWTypeNetPath.CST_VTNETP_ENDPOINT;
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] b = address.GetAddressBytes();
                if (b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254))
                    return VNWTypeNetPath.LAN;
            }
            else if (address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (address.GetAddressBytes()[0] & 0xFE) == 0xFC)
                return VNWTypeNetPath.LAN;
            return VNWTypeNetPath.Internet;
        }
    }
}
