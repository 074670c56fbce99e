/*
 * Enumerates IPv4 addresses by mapping each to a 32-bit number with the first byte highest,
 * counting up and mapping back; a start above the end yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace WakeOnLan.Tool.Helpers;

public static class RangeFinder
{
	/// <summary>
	/// Every IPv4 address from start to end, both included.
	/// </summary>
	public static IEnumerable<string> GetIpRange(IPAddress start, IPAddress end)
	{
		var last = ToNumber(end);
		for (var ip = ToNumber(start); ip <= last; ip++)
		{
			yield return ToAddress(ip).ToString();
			if (ip == uint.MaxValue) yield break;
		}
	}

	internal static uint ToNumber(IPAddress ip) =>
		ip.GetAddressBytes().Aggregate(0u, (number, part) => number << 8 | part);

	internal static IPAddress ToAddress(uint number) =>
		new IPAddress(new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number });
}
