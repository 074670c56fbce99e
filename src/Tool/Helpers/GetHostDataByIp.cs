using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace WakeOnLan.Tool.Helpers;

public static class GetHostDataByIp
{
	[DllImport("iphlpapi.dll", ExactSpelling = true)]
	private static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint physicalAddrLen);

	/// <summary>
	/// The host's DNS name ("pc.domain"), or "" when none comes within the timeout.
	/// </summary>
	public static string GetReverseDns(string ip, int timeoutMs)
	{
		try
		{
			var lookup = Dns.GetHostEntryAsync(IPAddress.Parse(ip));
			return lookup.Wait(timeoutMs) ? lookup.Result.HostName : "";
		}
		catch (Exception)
		{
			return "";
		}
	}

	/// <summary>
	/// The host's MAC address as "AA-BB-CC-DD-EE-FF", asked by ARP, or "".
	/// </summary>
	public static string GetMacByIp(string ip)
	{
		var mac = new byte[6];
		var length = (uint)mac.Length;
		if (SendARP(BitConverter.ToInt32(IPAddress.Parse(ip).GetAddressBytes(), 0), 0, mac, ref length) != 0)
			return "";
		return string.Join("-", mac.Take((int)length).Select(b => b.ToString("X2")));
	}
}
