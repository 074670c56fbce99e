using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace WakeOnLan.Tool.Helpers;

public static class WakeUp
{
	/// <summary>
	/// Sends the magic packet (six 0xFF bytes, then the MAC sixteen times) by UDP to ip,
	/// or to the broadcast address where ip is "", on the port in Settings.json's WakeOnLan.Port.
	/// </summary>
	public static void SendMagicPacket(string mac, string ip)
	{
		dynamic settings = JsonConvert.DeserializeObject(File.ReadAllText(GlobalVariables.SettingsPath));
		var macBytes = mac.Split('-', ':').Select(part => Convert.ToByte(part, 16)).ToArray();
		var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(macBytes, 16).SelectMany(b => b)).ToArray();

		using (var client = new UdpClient { EnableBroadcast = true })
		{
			var address = ip.Equals("") ? IPAddress.Broadcast : IPAddress.Parse(ip);
			client.Send(packet, packet.Length, new IPEndPoint(address, (int)settings.WakeOnLan.Port));
		}
	}
}
