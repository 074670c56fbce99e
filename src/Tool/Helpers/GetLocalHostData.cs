/*
 * Finds this PC's IPv4 address and the host range of its subnet. The shared lookup takes the first
 * IPv4 unicast address among interfaces that are up, with loopback sorted last (the sort keeps the
 * order of the others), and throws when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WakeOnLan.Tool.Helpers;

public static class GetLocalHostData
{
	/// <summary>
	/// This PC's IPv4 address.
	/// </summary>
	public static string GetLocalIp() => GetLocalAddress().Address.ToString();

	/// <summary>
	/// The first and the last host address of this PC's subnet.
	/// </summary>
	public static List<string> GetLocalIpFirstAndLastInSubNet()
	{
		var local = GetLocalAddress();
		var mask = RangeFinder.ToNumber(local.IPv4Mask);
		var network = RangeFinder.ToNumber(local.Address) & mask;
		return new List<string>
		{
			RangeFinder.ToAddress(network + 1).ToString(),
			RangeFinder.ToAddress((network | ~mask) - 1).ToString()
		};
	}

	private static UnicastIPAddressInformation GetLocalAddress() =>
		NetworkInterface.GetAllNetworkInterfaces()
			.Where(n => n.OperationalStatus == OperationalStatus.Up)
			.OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
			.SelectMany(n => n.GetIPProperties().UnicastAddresses)
			.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
}
