/*
 * Formats an address as text. IPv4 comes out as dotted decimal. For IPv6 only the first 8 bytes
 * are used, as four groups of four uppercase hex digits, each group followed by ':', so the result
 * ends with a colon.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
namespace TemplateObjet.API
{
	public static class IPAddressExtensions
	{
		public static string ToHostLongString(this IPAddress Addr)
		{
			if (Addr.AddressFamily == AddressFamily.InterNetworkV6)
			{
				byte[] Temp = new byte[8];
				Array.Copy(Addr.GetAddressBytes(), 0, Temp, 0, 8);

				StringBuilder ToReturn = new StringBuilder(20);

				int temp2 = 0;
				foreach (byte tst in Temp)
				{
					ToReturn.Append(tst.ToString("X2"));
					temp2 += 2;
					if (temp2 % 4 == 0) ToReturn.Append(":");
				}
				return ToReturn.ToString();
			}
			else
			{
				byte[] Temp = new byte[4];
				Addr.GetAddressBytes().CopyTo(Temp, 0);

				StringBuilder ToReturn = new StringBuilder(20);
				int temp2 = 1;
				foreach (byte tst in Temp)
				{
					ToReturn.Append(tst.ToString());
					if (temp2 < 4) ToReturn.Append(".");
					temp2 += 1;
				}
				return ToReturn.ToString();
			}
		}
	}
}
