using System;
using System.Net;

namespace RepDaemon.Manager
{
    /// <summary>
    /// Subnet membership of an address.
    /// </summary>
    public static class IPAddressSubnet
    {
        /// <summary>
        /// The address is in the subnet written "address/prefix length" (as "192.168.0.0/16"), of
        /// the same family.
        /// </summary>
        public static bool IsInSubnetMask(this IPAddress address, string subnet)
        {
            string[] parts = subnet.Split('/');
            IPAddress network = IPAddress.Parse(parts[0]);
            if (network.AddressFamily != address.AddressFamily)
                return false;
            byte[] a = address.GetAddressBytes(), n = network.GetAddressBytes();
            int bits = parts.Length > 1 ? int.Parse(parts[1]) : a.Length * 8;
            for (int i = 0; i < a.Length && bits > 0; i++, bits -= 8)
            {
                int mask = bits >= 8 ? 0xFF : (0xFF << (8 - bits)) & 0xFF;
                if ((a[i] & mask) != (n[i] & mask))
                    return false;
            }
            return true;
        }
    }
}
